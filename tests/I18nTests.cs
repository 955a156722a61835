/*
 * Checks I18n against a messages.txt whose header names an English column, a category column, and
 * de_DE and fr_FR columns. Each test selects a language with SetGuiLanguage and asserts what Msg,
 * Locales, LocaleFor and the Localize methods return or change. Some tests read messages.txt back
 * to see the lines I18n appended on a miss. The constructor and Dispose wrap every test so that
 * the static language, the UI culture and the current folder return to their former values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using I18N;
using Xunit;

// I18n and Report keep static state, and I18n reads messages.txt from the current folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Each test runs in a folder of its own with a fresh messages.txt, and the miss log that
	/// I18n keeps open is closed before and after.
	/// </summary>
	public class I18nTests : IDisposable
	{
		const string HEADER = "# Default Language\tCategory\tde_DE\tfr_FR";
		/// <summary>
		/// Captured when the instance is built, before the constructor changes the folder, so
		/// Dispose can return to it; the random name keeps each test's folder apart.
		/// </summary>
		readonly string previous = Directory.GetCurrentDirectory();
		readonly string folder = Path.Combine(Path.GetTempPath(), "i18n-" + Path.GetRandomFileName());
		readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;

		public I18nTests() {
			CloseLog();
			Directory.CreateDirectory(folder);
			Directory.SetCurrentDirectory(folder);
			string[] dialog = { "Title", "OK", "Box", "Name", "Check", "Radio", "Page", "Inside", "One", "Left", "Right", "Root", "Child", "Item" };
			// Save has an empty de_DE cell, so German falls back to the English text. The Line row
			// holds escaped \n and \t, which Msg must match against a real newline and tab.
			string text = HEADER + "\nOpen\tMenu\tÖffnen\tOuvrir\nSave\tMenu\t\tEnregistrer\nLine\\nTwo\\tEnd\tDialog\tZeile\\nZwei\tLigne\n"
				+ "Print\tTool\tDrucken\tImprimer\nPrint page\tTooltip\tSeite drucken\tImprimer la page\nFile\tMenu\tDatei\tFichier\n";
			// Dialog rows translate to the text plus -de or -fr, so an assert can tell a
			// translated control by its suffix.
			foreach (string message in dialog) text += message + "\tDialog\t" + message + "-de\t" + message + "-fr\n";
			File.WriteAllText("messages.txt", text);
		}

		public void Dispose() {
			CloseLog();
			Thread.CurrentThread.CurrentUICulture = uiCulture;
			I18n.SetGuiLanguage("en");
			Directory.SetCurrentDirectory(previous);
			Directory.Delete(folder, true);
		}

		static void CloseLog() {
			// The log field is private, so reflection reaches it. Closing the writer frees
			// messages.txt for reading and deleting, and the null leaves no closed writer in
			// I18n's static state.
			FieldInfo field = typeof(I18n).GetField("log", BindingFlags.NonPublic | BindingFlags.Static);
			StreamWriter log = field.GetValue(null) as StreamWriter;
			if (log != null) log.Close();
			field.SetValue(null, null);
		}

		static string[] FileLines() {
			// Misses are written into messages.txt itself, so the writer is closed first to flush
			// them and release the file.
			CloseLog();
			return File.ReadAllLines("messages.txt");
		}

		[Fact]
		public void LocalesListsTheHeaderColumnsAfterEnglish() {
			Assert.Equal(new[] { "en", "de_DE", "fr_FR" }, I18n.Locales);
			File.Delete("messages.txt");
			// Locales follows the file as it is now; without the file only English remains.
			Assert.Equal(new[] { "en" }, I18n.Locales);
		}

		[Fact]
		public void LocaleForFallsBackToTheUiCulture() {
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
			// The result is the UI culture's own name, with a hyphen, not the underscore form of
			// the header columns.
			Assert.Equal("fr-FR", I18n.LocaleFor(0x0407));
		}

		[Fact]
		public void MsgTranslatesFromEveryColumn() {
			I18n.SetGuiLanguage("de_DE");
			Assert.Equal("Öffnen", I18n.Msg("Open", I18n.MENU));
			Assert.Equal("Save", I18n.Msg("Save", I18n.MENU));
			Assert.Equal("Zeile\nZwei", I18n.Msg("Line\nTwo\tEnd", I18n.DIALOG));
			I18n.SetGuiLanguage("fr_FR");
			Assert.Equal("Ouvrir", I18n.Msg("Open", I18n.MENU));
			Assert.Equal("Enregistrer", I18n.Msg("Save", I18n.MENU));
		}

		[Fact]
		public void SetGuiLanguageFallsBackToTheUiLanguage() {
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-AT");
			// xx_XX has no column, so the UI culture decides, and its German language selects
			// de_DE even though the culture is de-AT.
			I18n.SetGuiLanguage("xx_XX");
			Assert.Equal("Öffnen", I18n.Msg("Open", I18n.MENU));
			foreach (string english in new[] { "C", "en", "en_GB" }) {
				I18n.SetGuiLanguage(english);
				Assert.Equal("Open", I18n.Msg("Open", I18n.MENU));
				// In English an unknown message comes back unchanged, without the ?! mark that a
				// German miss gets.
				Assert.Equal("Unknown", I18n.Msg("Unknown"));
			}
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
			I18n.SetGuiLanguage("xx_XX");
			Assert.Equal("Open", I18n.Msg("Open", I18n.MENU));
			// Italian has no column either, so text stays English and a Locale not found line is
			// added to messages.txt.
			Assert.Contains(FileLines(), line => line.StartsWith("I18n: Locale not found!\t"));
		}

		[Fact]
		public void MissIsMarkedAndLoggedOnce() {
			I18n.SetGuiLanguage("de_DE");
			Assert.Equal("?!Close\tnow", I18n.Msg("Close\tnow", I18n.MENU));
			Assert.Equal("?!Close\tnow", I18n.Msg("Close\tnow", I18n.MENU));
			string[] lines = FileLines();
			// The repeated miss adds no second line. The logged line escapes the tab and appends
			// the category, and the header stays first, so misses are appended rather than
			// rewriting the file.
			Assert.Equal(new[] { "Close\\tnow\tMenu" }, Array.FindAll(lines, line => line.StartsWith("Close")));
			Assert.Equal(HEADER, lines[0]);
		}

		[Fact]
		public void MessagesStayReadableAfterAMiss() {
			I18n.SetGuiLanguage("de_DE");
			I18n.Msg("Close", I18n.MENU);
			Assert.Equal(new[] { "en", "de_DE", "fr_FR" }, I18n.Locales);
			I18n.SetGuiLanguage("fr_FR");
			Assert.Equal("Ouvrir", I18n.Msg("Open", I18n.MENU));
		}

		[Fact]
		public void LocalizeFormTranslatesControlsAtEveryDepth() {
			I18n.SetGuiLanguage("de_DE");
			Form form = new Form();
			form.Text = "Title";
			GroupBox box = new GroupBox();
			box.Text = "Box";
			box.Controls.Add(new Label { Text = "Name" });
			TabControl tabs = new TabControl();
			tabs.TabPages.Add(new TabPage("Page"));
			tabs.TabPages[0].Controls.Add(new Label { Text = "Inside" });
			ComboBox combo = new ComboBox();
			combo.Items.AddRange(new object[] { "One", 2 });
			SplitContainer split = new SplitContainer();
			split.Panel1.Controls.Add(new Label { Text = "Left" });
			Panel panel = new Panel();
			panel.Controls.Add(new Label { Text = "Right" });
			form.Controls.AddRange(new Control[] { new Button { Text = "OK" }, new CheckBox { Text = "Check" },
				new RadioButton { Text = "Radio" }, box, tabs, combo, split, panel, new DataGridView(), new TextBox { Text = "Typed" } });
			I18n.LocalizeForm(form, I18n.DIALOG);
			Assert.Equal("Title-de", form.Text);
			Assert.Equal(new[] { "OK-de", "Check-de", "Radio-de", "Box-de" }, new[] { form.Controls[0].Text, form.Controls[1].Text, form.Controls[2].Text, box.Text });
			Assert.Equal(new[] { "Name-de", "Page-de", "Inside-de", "Left-de", "Right-de" },
				new[] { box.Controls[0].Text, tabs.TabPages[0].Text, tabs.TabPages[0].Controls[0].Text, split.Panel1.Controls[0].Text, panel.Controls[0].Text });
			// Only string items are translated; the integer item stays as it was.
			Assert.Equal(new object[] { "One-de", 2 }, new object[] { combo.Items[0], combo.Items[1] });
			// A TextBox keeps its text untouched, with no ?! mark of a miss.
			Assert.Equal("Typed", form.Controls[9].Text);
			// An unsupported control must raise exactly Exception, since Assert.Throws does not
			// accept a subclass.
			Assert.Throws<Exception>(() => I18n.Localize(new DateTimePicker(), I18n.DIALOG));
		}

		[Fact]
		public void LocalizeTranslatesListsToolBarsToolStripsAndTrees() {
			I18n.SetGuiLanguage("de_DE");
			CheckedListBox list = new CheckedListBox();
			list.Items.Add("Item");
			ToolBar toolBar = new ToolBar();
			toolBar.Buttons.Add(new ToolBarButton("Print") { ToolTipText = "Print page" });
			MenuStrip strip = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("File");
			file.DropDownItems.Add(new ToolStripMenuItem("Open"));
			strip.Items.Add(file);
			strip.Items.Add(new ToolStripButton("Print") { ToolTipText = "Print page" });
			TreeView tree = new TreeView();
			tree.Nodes.Add("Root").Nodes.Add("Child");
			// Although DIALOG is passed, tool bar buttons, strip items and tooltips take their
			// text from the Tool, Menu and Tooltip rows, as the German texts asserted below show.
			foreach (Control control in new Control[] { list, toolBar, strip, tree }) I18n.Localize(control, I18n.DIALOG);
			Assert.Equal("Item-de", list.Items[0]);
			Assert.Equal(new[] { "Drucken", "Seite drucken" }, new[] { toolBar.Buttons[0].Text, toolBar.Buttons[0].ToolTipText });
			Assert.Equal(new[] { "Datei", "Öffnen", "Drucken", "Seite drucken" },
				new[] { file.Text, file.DropDownItems[0].Text, strip.Items[1].Text, strip.Items[1].ToolTipText });
			Assert.Equal(new[] { "Root-de", "Child-de" }, new[] { tree.Nodes[0].Text, tree.Nodes[0].Nodes[0].Text });
		}

		[Fact]
		public void LocalizeToolTipsDescendsIntoTabPages() {
			I18n.SetGuiLanguage("fr_FR");
			ToolTip toolTip = new ToolTip();
			Panel owner = new Panel();
			Button button = new Button();
			TabControl tabs = new TabControl();
			tabs.TabPages.Add(new TabPage());
			Label label = new Label();
			tabs.TabPages[0].Controls.Add(label);
			owner.Controls.AddRange(new Control[] { button, tabs });
			toolTip.SetToolTip(button, "Print page");
			toolTip.SetToolTip(label, "Print page");
			// Only owner.Controls is passed, yet the label inside the tab page is reached too.
			I18n.LocalizeToolTips(toolTip, owner.Controls);
			Assert.Equal("Imprimer la page", toolTip.GetToolTip(button));
			Assert.Equal("Imprimer la page", toolTip.GetToolTip(label));
		}

		[Fact]
		public void LocalizeMenuTranslatesItems() {
			I18n.SetGuiLanguage("de_DE");
			MainMenu menu = new MainMenu(new[] { new MenuItem("File", new[] { new MenuItem("Open") }) });
			I18n.LocalizeMenu(menu);
			Assert.Equal(new[] { "Datei", "Öffnen" }, new[] { menu.MenuItems[0].Text, menu.MenuItems[0].MenuItems[0].Text });
		}
	}
}
