/*
 * Deletes registry entries under a given hive, first passing each deletion through
 * Report.Instance.Confirm, which asks the user only in interactive mode and always logs the
 * answer. PruneRegistry removes one named subkey. PruneRegistryClasses removes progIDs starting
 * with VCT. or VCT11., plus CLSID entries whose InprocServer32 Assembly value ends with the token.
 * PruneRegistryAddins applies the same prefix match under PowerPoint's Addins key. Failures are
 * reported through Report.Instance.Info rather than thrown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace VctManagement
{
	public class RegistryTools
	{
		/// <summary>
		/// Deletes hive\path\key only when the path opens, the key is a direct subkey and the
		/// report confirms; a deletion error goes into the report.
		/// </summary>
		public static void PruneRegistry(RegistryKey hive,string path,string key) 
		{
			RegistryKey parent = hive.OpenSubKey(path,true);
				// Names are compared case-insensitively against the direct subkeys of path, so
				// deeper keys never match.
				if (parent!=null && new List<string>(parent.GetSubKeyNames()).Exists(name => name.Equals(key, StringComparison.InvariantCultureIgnoreCase)) && Report.Instance.Confirm("delete registry key "+hive.Name+"\\"+path+"\\"+key)) {
					try {
						parent.DeleteSubKeyTree(key);
					} catch (Exception e) {
						Report.Instance.Info("exception deleting registry subtree "+parent.Name+"\\"+key+": "+e.Message);
					}
		 	}
			if (parent!=null) parent.Close();
		}

		/// <summary>
		/// The two passes have separate try blocks, so if Software\Classes is missing (a null key
		/// whose use throws), the CLSID pass still runs.
		/// </summary>
		public static void PruneRegistryClasses(RegistryKey hive, string token) {
			try {
				RegistryKey classes = hive.OpenSubKey("Software\\Classes",true);
				String[] names = classes.GetSubKeyNames();
				for (int i = 0; i < names.Length; i++) {
					string name = names[i];
					if ((name.StartsWith("VCT.", StringComparison.InvariantCultureIgnoreCase) ||
						name.StartsWith("VCT11.", StringComparison.InvariantCultureIgnoreCase)) &&
						Report.Instance.Confirm("delete progID "+name+" in "+hive.Name)) {
						try {
							classes.DeleteSubKeyTree(name);
						}
						catch (Exception e) {
							Report.Instance.Info("exception deleting registry subtree "+classes.Name+"\\"+name+": "+e.Message);
						}
					}
				}
				classes.Close();
			} catch (Exception e) {
				Report.Instance.Info("exception: couldnt open registry tree "+hive.Name+"\\Software\\Classes: "+e.Message);
			}
			try {
				RegistryKey CLSID = hive.OpenSubKey("Software\\Classes\\CLSID",true);
				String[] guids = CLSID.GetSubKeyNames();
				for (int i = 0; i < guids.Length; i++) {
					string guid = guids[i];
					// The entry is opened read-only and closed before any deletion; CLSIDs without
					// InprocServer32 are skipped.
					RegistryKey entry = CLSID.OpenSubKey(guid);
					RegistryKey key = entry.OpenSubKey("InprocServer32");
					entry.Close();
					if (key == null)
						continue;
					Object asm = key.GetValue("Assembly",null);
					key.Close();
					// Matches when the Assembly value ends with the token, ignoring case.
					if (asm != null && asm.ToString().EndsWith(token,StringComparison.InvariantCultureIgnoreCase) && Report.Instance.Confirm("delete registry class "+guid+" ("+asm+") in "+hive.Name)) {
						try {
							CLSID.DeleteSubKeyTree(guid);
						}
						catch (Exception e) {
							Report.Instance.Info("exception deleting registry subtree "+CLSID.Name+"\\"+guid+": "+e.Message);
						}
					}
				}
				CLSID.Close();
			}
			catch (Exception e) {
				Report.Instance.Info("couldnt open registry tree "+hive.Name+"...CLSID: "+e.Message);
			}
		}
		
		public static void PruneRegistryAddins(RegistryKey hive) {
			RegistryKey addins = hive.OpenSubKey("Software\\Microsoft\\Office\\PowerPoint\\Addins",true);
			if (addins == null)
				return;
			// A single try wraps the whole loop, so the first failed deletion skips the remaining
			// add-in names.
			try {
				string[] names = addins.GetSubKeyNames();
				for (int i = 0; i < names.Length; i++) {
					string name = names[i];
					if ((name.StartsWith("VCT.", StringComparison.InvariantCultureIgnoreCase) ||
						name.StartsWith("VCT11.", StringComparison.InvariantCultureIgnoreCase)) &&
						Report.Instance.Confirm("delete progID "+name+" in "+hive.Name))
						addins.DeleteSubKeyTree(name);
				}
			}
			catch (Exception e) {
				Report.Instance.Info("exception deleting registry subtree "+addins.Name+"\\... "+e.Message);
			}
			addins.Close();
		}
	}
}
