/*
 * Exercises RegistryTools' pruning and the Report that records what it did, with each test on a
 * fresh key under HKEY_CURRENT_USER\Software. A test runs a pruning call, then ReportText captures
 * what ShowReport(false) prints, and the asserts compare that text and the remaining subkeys.
 * Because the report is non-interactive, confirmations come back as YES without a dialog.
 */
using System;
using System.IO;
using Microsoft.Win32;
using VctManagement;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The registry jobs run on a hive of the tests' own under HKEY_CURRENT_USER, which is removed
	/// afterwards; the report is non-interactive.
	/// </summary>
	public class VctManagementTests : IDisposable
	{
		const string ROOT = "Software\\VctManagementTests";
		readonly RegistryKey hive = Registry.CurrentUser.CreateSubKey(ROOT);

		public VctManagementTests() {
			Report.Instance = new Report(false);
		}

		public void Dispose() {
			hive.Close();
			// The false argument means an already missing key is no error; the hive handle is
			// closed first.
			Registry.CurrentUser.DeleteSubKeyTree(ROOT, false);
			Report.Instance = null;
		}

		static string ReportText() {
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			// ShowReport writes to Console.Out, so it is swapped for a StringWriter and restored
			// in finally even if ShowReport throws.
			Console.SetOut(output);
			try {
				Report.Instance.ShowReport(false);
			} finally {
				Console.SetOut(console);
			}
			return output.ToString();
		}

		string[] SubKeys(string path) {
			using (RegistryKey key = hive.OpenSubKey(path)) {
				return key.GetSubKeyNames();
			}
		}

		[Fact]
		public void PruneRegistryDeletesTheKeyInAnyCase() {
			hive.CreateSubKey("Software\\Vendor\\VCT\\Settings").Close();
			hive.CreateSubKey("Software\\Vendor\\Other").Close();
			RegistryTools.PruneRegistry(hive, "Software\\Vendor", "Missing");
			RegistryTools.PruneRegistry(hive, "Software\\Nowhere", "VCT");
			// A missing key and a missing path are both skipped without a report line.
			Assert.Equal("Report:\n\n", ReportText());
			RegistryTools.PruneRegistry(hive, "Software\\Vendor", "VCT");
			Assert.Equal(new[] { "other" }, SubKeys("Software\\Vendor"));
			// The report names the full key, starting with the hive's own name.
			Assert.Equal("Report:\n\nCONFIRM: delete registry key " + hive.Name + "\\Software\\Vendor\\VCT ? - YES\n", ReportText());
		}

		[Fact]
		public void PruneRegistryClassesDeletesProgIdsAndClassesOfTheAssembly() {
			foreach (string name in new[] { "VCT.Addin", "vct11.Document", "Other.Addin", "VCTX.Addin" }) hive.CreateSubKey("Software\\Classes\\" + name).Close();
			using (RegistryKey server = hive.CreateSubKey("Software\\Classes\\CLSID\\{1}\\InprocServer32")) server.SetValue("Assembly", "Vct.Addin, Version=1.0, VctAddin");
			using (RegistryKey server = hive.CreateSubKey("Software\\Classes\\CLSID\\{2}\\InprocServer32")) server.SetValue("Assembly", "VctAddin.Other");
			hive.CreateSubKey("Software\\Classes\\CLSID\\{3}").Close();
			// The lower-case token still matches. VCT. and vct11. progIDs are deleted, while
			// VCTX.Addin stays. Class {1}, whose Assembly value lists the token after a comma, is
			// deleted. {2}, whose value only begins with it, remains, as does {3}, which has no
			// InprocServer32.
			RegistryTools.PruneRegistryClasses(hive, "vctaddin");
			Assert.Equal(new[] { "clsid", "other.addin", "vctx.addin" }, Sorted(SubKeys("Software\\Classes")));
			Assert.Equal(new[] { "{2}", "{3}" }, Sorted(SubKeys("Software\\Classes\\CLSID")));
			string report = ReportText();
			Assert.Contains("delete progID vct.addin in", report);
			Assert.Contains("delete registry class {1} (Vct.Addin, Version=1.0, VctAddin)", report);
		}

		[Fact]
		public void PruneRegistryClassesReportsAMissingClassesKey() {
			RegistryTools.PruneRegistryClasses(hive, "VctAddin");
			string[] lines = ReportText().Split('\n');
			// Index 2 is the first entry after the header and blank line; failing to open the tree
			// yields an Error entry followed by an Information entry.
			Assert.StartsWith("Error: exception: couldnt open registry tree " + hive.Name + "\\Software\\Classes", lines[2]);
			Assert.StartsWith("Information: couldnt open registry tree", lines[3]);
		}

		[Fact]
		public void PruneRegistryAddinsDeletesTheVctAddins() {
			RegistryTools.PruneRegistryAddins(hive);
			// With no Addins key, nothing is deleted or reported.
			Assert.Equal("Report:\n\n", ReportText());
			foreach (string name in new[] { "VCT.Addin", "VCT11.Addin", "Other.Addin" }) hive.CreateSubKey("Software\\Microsoft\\Office\\PowerPoint\\Addins\\" + name).Close();
			RegistryTools.PruneRegistryAddins(hive);
			Assert.Equal(new[] { "other.addin" }, SubKeys("Software\\Microsoft\\Office\\PowerPoint\\Addins"));
		}

		[Fact]
		public void ReportCollectsConfirmationsAndMessages() {
			Assert.True(Report.Instance.Confirm("delete it"));
			Report.Instance.Info("Exception: it failed");
			Report.Instance.Info("it is done");
			// A message starting with Exception is listed as Error and others as Information, in
			// call order.
			Assert.Equal("Report:\n\nCONFIRM: delete it ? - YES\nError: Exception: it failed\nInformation: it is done\n", ReportText());
		}

		static string[] Sorted(string[] names) {
			// GetSubKeyNames promises no order, so the names are sorted in place by ordinal
			// comparison before comparing.
			Array.Sort(names, StringComparer.Ordinal);
			return names;
		}
	}
}
