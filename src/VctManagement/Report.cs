/*
 * Collects confirmations and messages as category-prefixed lines, then shows them at the end
 * either in this dialog's read-only text box or on the console. One shared instance is created
 * non-interactive on first use unless it is replaced through the setter. In interactive mode
 * Confirm and Info also show message boxes as they happen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VctManagement
{
	public class Report : Form
	{
		public Report(bool interactive)
		{
			Interactive = interactive;
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		private TextBox messages;
		private Button buttonOK;
		
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.messages = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messages
			// 
			this.messages.Location = new System.Drawing.Point(12, 12);
			this.messages.Multiline = true;
			this.messages.Name = "messages";
			this.messages.ReadOnly = true;
			this.messages.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.messages.Size = new System.Drawing.Size(481, 244);
			this.messages.TabIndex = 0;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(418, 275);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.Done);
			// 
			// Report
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(505, 310);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.messages);
			this.Name = "Report";
			this.Text = "Report";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private static Report instance;
		public static Report Instance
		{
			get {
				if (instance == null) instance = new Report(false);
				return instance;
			}
			// Replacing the instance disposes the old one, and any lines it had collected are
			// lost.
			set {
				if (instance != null) instance.Dispose();
				instance = value;
			}
		}

		bool Interactive;

		List<String> lines = new List<string>();

		public bool Confirm(String msg)
		{
			bool ok = true;
			// When not interactive, every confirmation answers yes.
			if (Interactive) {
				ok = DialogResult.OK == MessageBox.Show(msg+" ?","Confirm",MessageBoxButtons.OKCancel,MessageBoxIcon.Exclamation);
			}
			Log("CONFIRM", msg+" ? - "+(ok ? "YES" : "NO"));
			return ok;
		}

		public void Info(String msg)
		{
			// Messages starting with "exception" (case-insensitive) are logged as Error; all
			// others, including "couldnt open ...", are logged as Information.
			bool err = msg.StartsWith("exception",StringComparison.InvariantCultureIgnoreCase);
			String category = err ? "Error" : "Information";
			if (Interactive) {
				MessageBoxIcon icon = err ? MessageBoxIcon.Error : MessageBoxIcon.Information;
				MessageBox.Show(msg,category,MessageBoxButtons.OK,icon);
			}
			Log(category, msg);
		}

		public void Log(String cat, String msg)
		{
			lines.Add(cat+": "+msg);
		}
		
		public void ShowReport()
		{
			ShowReport(Interactive);
		}
		
		public void ShowReport(bool gui)
		{
			// The GUI path fills the text box just before showing the modal dialog; otherwise the
			// report goes to standard output.
			if (gui) {
				messages.Lines = lines.ToArray();
				ShowDialog();
			} else {
				String str = "Report:\n\n";
				foreach (string line in lines) {
					str += line;
					str += "\n";
				}
				Console.Write(str);
			}
		}

		private void Done(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
