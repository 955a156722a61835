/*
 * Picks a locale from the first argument or from the UI culture's LCID, prints the locales I18n
 * offers, and selects one. It then builds an English form with a menu, a tool strip, a label, a
 * check box, a button with a tool tip and a tree. Translation runs only after every control, menu
 * item and tool tip exists, so the three Localize calls reach all of them before the form is
 * shown.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using I18N;

namespace I18nExample
{
	/// <summary>
	/// I18nExample [locale]: shows a form translated from messages.txt in the current folder,
	/// into the locale given or else that of the UI culture.
	/// </summary>
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			string locale = args.Length > 0 ? args[0] : I18n.LocaleFor(CultureInfo.CurrentUICulture.LCID);
			Console.WriteLine("Locales: " + string.Join(", ", I18n.Locales));
			I18n.SetGuiLanguage(locale);

			Form form = new Form();
			form.Text = "I18n Example";
			form.ClientSize = new Size(320, 240);
			form.Menu = new MainMenu(new MenuItem[] { new MenuItem("File", new MenuItem[] { new MenuItem("Quit", (sender, e) => Application.Exit()) }) });
			ToolStrip toolStrip = new ToolStrip();
			ToolStripButton print = new ToolStripButton("Print");
			print.ToolTipText = "Prints the page";
			toolStrip.Items.Add(print);
			Label label = new Label();
			label.Text = "Your name:";
			label.SetBounds(10, 40, 140, 20);
			CheckBox check = new CheckBox();
			check.Text = "Remember me";
			check.SetBounds(10, 70, 140, 20);
			Button button = new Button();
			button.Text = "Open";
			button.SetBounds(10, 100, 140, 25);
			TreeView tree = new TreeView();
			tree.Nodes.Add("Documents").Nodes.Add("Letters");
			tree.ExpandAll();
			tree.SetBounds(160, 40, 150, 190);
			form.Controls.AddRange(new Control[] { toolStrip, label, check, button, tree });
			ToolTip toolTip = new ToolTip();
			toolTip.SetToolTip(button, "Opens a file");

			// SetGuiLanguage has already run, so these calls translate into the chosen locale.
			I18n.LocalizeForm(form, I18n.DIALOG);
			I18n.LocalizeMenu(form.Menu);
			I18n.LocalizeToolTips(toolTip, form.Controls);
			Application.Run(form);
		}
	}
}
