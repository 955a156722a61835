/*
 * Translates user-interface strings using a tab-separated table in messages.txt. The table's
 * header names a default-language column, a category column and one column per locale.
 * SetGuiLanguage must run first: it fills a static dictionary keyed by message and context from
 * the chosen column, and while that dictionary is empty Msg returns text unchanged. The Localize
 * methods walk Windows Forms controls, tool strips, tree nodes and menus, passing each text
 * through Msg with a category. A lookup miss is shown with a "?!" prefix and appended to
 * messages.txt through a writer that stays open, so the file also collects strings awaiting
 * translation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using System.IO;

namespace I18N
{
	public partial class I18n
	{
		/// <summary>
		/// Category strings serve as the context half of a key, so the same text under MENU and
		/// TOOLTIP can translate differently.
		/// </summary>
		public const string CAPTION = "Caption";
		public const string MENU = "Menu";
		public const string TOOLBAR = "Tool";
		public const string TOOLTIP = "Tooltip";
		public const string DOC_CONTENT = "Document Content";
		public const string DIALOG = "Dialog";
		public const string LABEL = "Label";

		/// <summary>
		/// Every member is static, so instances are never needed.
		/// </summary>
		private I18n() {}

		/// <summary>
		/// "en" always comes first, followed by the header columns from index 2 on, since column 0
		/// is the default language and column 1 the category; any failure, such as a missing file,
		/// leaves just "en".
		/// </summary>
		public static List<string> Locales { get {
			List<string> result = new List<string>();
			result.Add("en");
			StreamReader reader = null;
			try {
				// FileShare.ReadWrite lets this open the file even while LogWrite's writer holds
				// it.
				reader = new StreamReader(new FileStream("messages.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				string[] header = reader.ReadLine().Split(SEPARATOR);
				for (int i = 2; i < header.Length; i++) {
					result.Add(header[i]);
				}
				reader.Close();
			} catch {
				if (reader != null) reader.Close();
			}
			return result;
		} }

		/// <summary>
		/// Returns the name of the installed culture whose LCID equals languageID, or the current
		/// UI culture's name if none matches.
		/// </summary>
		public static string LocaleFor(int languageID) {
			string locale = CultureInfo.CurrentUICulture.Name;
			foreach (CultureInfo info in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures)) {
				if (languageID == info.LCID) {
					locale = info.Name;
					break;
				}
			}
			return locale;
		}

		/// <summary>
		/// Sets up the translation database for the given language locale
		/// from the file "messages.txt".
		/// If the locale is not found in the file header, the two-letter
		/// language of the current UI culture is tried instead.
		/// Without a matching column, the default english messages are kept.
		/// </summary>
		public static void SetGuiLanguage(string locale) {
			// Clearing comes before every early return, so a missing file or an unusable column
			// leaves an empty table, which Msg treats as pass-through.
			messages.Clear();
			string fileName = "messages.txt";
			if (!File.Exists(fileName))
				return;
			StreamReader reader = null;
			try {
				reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				string header = reader.ReadLine();
				string[] header_locales = header.Split(SEPARATOR);
				// With header "# Default Language, Category, de_DE", locale "de" gives 2, "en"
				// gives 0 and "fr" gives 3, which equals the length and triggers the UI-culture
				// retry.
				int j = findLocale(header_locales, locale);
				if (j == header_locales.Length) {
					locale = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
					j = findLocale(header_locales, locale);
				}
				// Index 0 is the default-language column, so the table stays empty and English
				// passes through without logging.
				if (j == header_locales.Length || j == 0) {
					reader.Close();
					if (j == header_locales.Length) {
						LogWrite("I18n: Locale not found!",locale+"-"+locale.Length+" "+j+"/"+header_locales.Length+" not in "+header);
					}
					return;
				}
				string line;
				while ((line = reader.ReadLine()) != null) {
					// split lines with more than one occurrence of tabs:
					string[] columns = line.Split(SEPARATOR);
					// Rows too short to reach column j are skipped, and a later row with the same
					// message and context overwrites an earlier one.
					if (columns.Length > j) {
						MsgKey key;
						key.message = columns[0];
						key.context = columns[1];
						// An empty translation cell falls back to the key text, which is still in
						// escaped form until Msg unescapes it.
						messages[key] = columns[j].Length > 0 ? columns[j] : key.message;
					}
				}
				reader.Close();
			}
			catch (Exception e) {
				if (reader != null) reader.Close();
				// Errors are shown rather than thrown, and rows read before the failure stay in
				// the table.
				MessageBox.Show("Couldn't read locale "+locale+": "+e.Message+"\n"+e.StackTrace);
			}
		}

		/// <summary>
		/// Tries an exact header match, then for a two-letter locale the first header beginning
		/// with it, then maps "C", "en" and "en_*" to column 0; header.Length means not found.
		/// </summary>
		private static int findLocale(string[] header, string locale) {
			int j = 0;
			while (j < header.Length && !locale.Equals(header[j])) j++;
			if (j == header.Length && locale.Length == 2) {
				j = 0;
				while (j < header.Length && !header[j].StartsWith(locale)) j++;
			}
			if (j == header.Length && (locale == "C" || locale == "en" || locale.StartsWith("en_"))) j = 0;
			return j;
		}

		/// <summary> Unordered list of key-value pairs (first=key, second=value) </summary>
		private static Dictionary<MsgKey, string> messages = new Dictionary<MsgKey, string>();

		/// <summary>
		/// "txt" is the key pointing to the translation (also the
		/// message in default English). "comment" is supposed to help the
		/// human or machine translators. To be used like
		/// string.Format(I18n.Msg("You have {0} points to {1}."
		/// 	, "in a jazz context"), points, usrname)
		/// Note: if a language file is not found, then messages pass
		/// through unchanged.
		/// </summary>
		/// <param name="txt"> Key and default message </param>
		/// <param name="comment"> Translation context </param>
		/// <returns> translated message </returns>
		public static string Msg(string txt, string comment) {
			// Null or empty text returns "" before any lookup, so empty control texts never reach
			// the log.
			if (txt == null || txt.Length == 0) return "";
			// An empty table means no language was loaded, so the text passes through unchanged.
			if (messages.Count == 0) return txt;
			// The text is escaped to match keys read from the file, where newlines and tabs are
			// written as backslash sequences.
			MsgKey key = new MsgKey(Escape(txt), comment);
			if (messages.ContainsKey(key)) return Unescape(messages[key]);
			LogWrite(txt, comment);
			// The "?!" prefix marks untranslated text on screen; the miss is also appended to the
			// message file, once, as it is kept in the table from now on.
			messages[key] = "?!"+key.message;
			return "?!"+txt;
		}

		private static StreamWriter log;
		/// <summary>
		/// The writer opens lazily on the first miss and stays open for the rest of the run,
		/// flushed after each line.
		/// </summary>
		static void LogWrite(string txt, string comment)
		{
			if (log == null) {
				string fileName = "messages.txt";
				if (!File.Exists(fileName)) {
					log = new StreamWriter(new FileStream(fileName,FileMode.OpenOrCreate,FileAccess.Write,FileShare.Read));
					log.WriteLine("# Default Language\tCategory\tde_DE");
				} else {
					// Lines are gathered as dictionary keys, so duplicates and blank lines
					// disappear before the file is rewritten.
					Dictionary<string,bool> table = new Dictionary<string, bool>();
					StreamReader reader = new StreamReader(fileName);
					string header = reader.ReadLine();
					while (!reader.EndOfStream) {
						string line = reader.ReadLine();
						if (line == null || line.Equals("")) continue;
					 	table[line] = true;
					}
					reader.Close();
					// Truncate empties the file, which is then rewritten with the header followed
					// by each distinct line.
					log = new StreamWriter(new FileStream(fileName,FileMode.Truncate,FileAccess.Write,FileShare.Read));
					log.WriteLine(header);
					foreach (KeyValuePair<string,bool> key in table) log.WriteLine(key.Key);
				}
			}
			// Escaping keeps the message on one line and free of the tab separator; the comment
			// becomes the category column.
			log.WriteLine(Escape(txt) + "\t" + comment);
			log.Flush();
		}

		public static string Msg(string txt) {
			return Msg(txt, "");
		}

		/// <summary> "\n" => "\\n" and "\r" => "\\r"
		/// </summary>
		private static string Escape(string txt) {
			// Replaces carriage returns, tabs and newlines with backslash sequences; Unescape
			// reverses the three replacements.
			return txt.Replace("\r", "\\r").Replace("\t", "\\t").Replace("\n", "\\n");
		}

		/// <summary> "\\n" => "\n" and "\\r" => "\r"
		/// </summary>
		private static string Unescape(string txt) {
			return txt.Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\n", "\n");
		}

		private static readonly char[] SEPARATOR = new char[] { '\t' };

		/// <summary>
		/// Run this once per form, because a second pass would look up already-translated text and
		/// log it as a miss.
		/// </summary>
		public static void LocalizeForm(Form form, string category) {
			form.Text = I18n.Msg(form.Text, category);
			Localize(form.Controls, category);
		}

		public static void Localize(Control.ControlCollection coll, string category) {
			foreach (Control child in coll) {
				Localize(child, category);
			}
		}

		public static void Localize(Control control, string category) {
			// Order matters: CheckedListBox is matched before ListBox and TabPage before Panel,
			// because each derives from the later type.
			if (control is Button) LocalizeButton(control as Button, category);
			else if (control is CheckBox) LocalizeCheckBox(control as CheckBox, category);
			else if (control is CheckedListBox) LocalizeCheckedListBox(control as CheckedListBox, category);
			else if (control is ComboBox) LocalizeComboBox(control as ComboBox, category);
			else if (control is Form) LocalizeForm(control as Form, category);
			else if (control is GroupBox) LocalizeGroupBox(control as GroupBox, category);
			else if (control is Label) LocalizeLabel(control as Label, category);
			else if (control is ListBox) LocalizeListBox(control as ListBox, category);
			else if (control is ListView) LocalizeListView(control as ListView, category);
			else if (control is RadioButton) LocalizeRadioButton(control as RadioButton, category);
			else if (control is TabControl) LocalizeTabControl(control as TabControl, category);
			else if (control is TabPage) LocalizeTabPage(control as TabPage, category);
			else if (control is TextBox) LocalizeTextBox(control as TextBox, category);
			else if (control is ToolBar) LocalizeToolBar(control as ToolBar, category);
			else if (control is ToolStrip) LocalizeToolStrip(control as ToolStrip, category);
			else if (control is TreeView) LocalizeTreeView(control as TreeView, category);
			else if (control is DataGridView ||
					 control is VScrollBar || control is HScrollBar ||
					 control is NumericUpDown || control is PictureBox ||
					 control is ProgressBar || control is TrackBar) {} //ignore
			else if (control is SplitContainer) LocalizeSplitContainer(control as SplitContainer, category);
			else if (control is Panel) LocalizePanel(control as Panel, category);
			else if (control != null) { throw new Exception("I18N.LocalizeControl: not yet implemented: " + control.GetType()); }
			else throw new Exception("I18N.LocalizeControl: argument is null");
		}

		private static void LocalizeRadioButton(RadioButton radioButton, string category) {
			radioButton.Text = I18n.Msg(radioButton.Text, category);
		}

		/// <summary>
		/// List boxes and list views are left untranslated.
		/// </summary>
		static void LocalizeListBox(ListBox listBox, string category) {}

		static void LocalizeListView(ListView listview, string category) {}

		public static void LocalizeCheckBox(CheckBox checkBox, string category) {
			checkBox.Text = I18n.Msg(checkBox.Text, category);
		}

		public static void LocalizeComboBox(ComboBox comboBox, string category) {
			for (int i = 0; i < comboBox.Items.Count; i++) {
			   // Only string items are replaced; object items keep their own display text.
			   if (comboBox.Items[i] is String) comboBox.Items[i] = I18n.Msg(comboBox.Items[i] as string, category);
			}
		}

		public static void LocalizeCheckedListBox(CheckedListBox checkedListBox, string category) {
			for (int i = 0; i < checkedListBox.Items.Count; i++) {
				if (checkedListBox.Items[i] is String) checkedListBox.Items[i] = I18n.Msg(checkedListBox.Items[i] as string, category);
			}
		}

		public static void LocalizeGroupBox(GroupBox groupBox, string category) {
			groupBox.Text = I18n.Msg(groupBox.Text, category);
			Localize(groupBox.Controls, category);
		}

		public static void LocalizeLabel(Label label, string category) {
			label.Text = I18n.Msg(label.Text, category);
		}

		public static void LocalizeTabControl(TabControl tabControl, string category) {
			// A TabControl's Controls are its tab pages, which then take the TabPage branch.
			Localize(tabControl.Controls, category);
		}

		public static void LocalizeTabPage(TabPage tabPage, string category) {
			tabPage.Text = I18n.Msg(tabPage.Text, category);
			Localize(tabPage.Controls, category);
		}

		public static void LocalizePanel(Panel panel, string category) {
			Localize(panel.Controls, category);
		}

		public static void LocalizeSplitContainer(SplitContainer split, string category) {
			// Each panel is a SplitterPanel, which derives from Panel and so takes the Panel
			// branch.
			Localize(split.Panel1, category);
			Localize(split.Panel2, category);
		}

		public static void LocalizeTextBox(TextBox textBox, string category) {
		}

		/// <summary>
		/// The category argument is ignored: button text uses TOOLBAR and tooltips use TOOLTIP.
		/// </summary>
		public static void LocalizeToolBar(ToolBar toolBar, string category) {
			foreach (ToolBarButton button in toolBar.Buttons) {
				button.Text = I18n.Msg(button.Text, I18n.TOOLBAR);
				button.ToolTipText = I18n.Msg(button.ToolTipText, I18n.TOOLTIP);
			}
		}

		/// <summary>
		/// Menu items are looked up under MENU as in LocalizeMenuItem, other items under TOOLBAR.
		/// </summary>
		public static void LocalizeToolStrip(ToolStrip toolStrip, string category) {
			LocalizeToolStripItems(toolStrip.Items);
		}

		/// <summary>
		/// Recurses through drop-down items, so nested menus of any depth are translated.
		/// </summary>
		static void LocalizeToolStripItems(ToolStripItemCollection items) {
			foreach (ToolStripItem item in items) {
				item.ToolTipText = I18n.Msg(item.ToolTipText, I18n.TOOLTIP);
				item.Text = I18n.Msg(item.Text, item is ToolStripMenuItem ? I18n.MENU : I18n.TOOLBAR);
				if (item is ToolStripDropDownItem) LocalizeToolStripItems((item as ToolStripDropDownItem).DropDownItems);
			}
		}

		public static void LocalizeTreeView(TreeView treeView, string category) {
			LocalizeTreeNodes(treeView.Nodes, category);
		}

		/// <summary>
		/// Recurses depth-first through child nodes, applying the same category to every node.
		/// </summary>
		static void LocalizeTreeNodes(TreeNodeCollection nodes, string category) {
			foreach (TreeNode node in nodes) {
				node.Text = I18n.Msg(node.Text, category);
				LocalizeTreeNodes(node.Nodes, category);
			}
		}

		/// <summary>
		/// To be called from client code since this library cannot access the ToolTips of a Form.
		/// </summary>
		public static void LocalizeToolTips(ToolTip toolTips, Control.ControlCollection controls) {
			// Only the given controls and the children of tab pages are visited; controls nested
			// inside panels or group boxes keep their tooltips.
			foreach (Control control in controls) {
				toolTips.SetToolTip(control, I18n.Msg(toolTips.GetToolTip(control), I18n.TOOLTIP));
				if (control is TabControl) {
					foreach (TabPage page in (control as TabControl).TabPages) {
						toolTips.SetToolTip(page, I18n.Msg(toolTips.GetToolTip(page), I18n.TOOLTIP));
						LocalizeToolTips(toolTips, page.Controls);
					}
				}
			}
		}

		/// <summary>
		/// Accepts any ButtonBase, but the dispatcher routes only Button here.
		/// </summary>
		public static void LocalizeButton(ButtonBase button, string category) {
		   button.Text = I18n.Msg(button.Text, category);
		}

		public static void LocalizeMenu(Menu menu) {
			foreach (MenuItem item in menu.MenuItems) {
				LocalizeMenuItem(item);
			}
		}

		/// <summary>
		/// A MenuItem is itself a Menu, so this recurses through submenus and stops at items with
		/// no children.
		/// </summary>
		public static void LocalizeMenuItem(MenuItem item) {
			item.Text = I18n.Msg(item.Text, I18n.MENU);
			LocalizeMenu(item);
		}

	}
}
