/*
 * Shows setup log text read-only in a fixed tool window with a scrolling, non-wrapping box; Close
 * is the cancel button, so Escape also closes the window.
 */
namespace Evvilix.Installation
{
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

	/// <summary>
	/// Shows the setup log (View Details).
	/// </summary>
	public class FormLog : System.Windows.Forms.Form
	{
        private System.Windows.Forms.TextBox textLog;
        private System.Windows.Forms.Button bClose;

		public FormLog()
		{
			// Creates textLog, so Content can be used only after this call.
			InitializeComponent();
		}

		/// <summary>
		/// The text shown.
		/// </summary>
		public string Content
		{
			get { return textLog.Text; }
			set { textLog.Text = value; }
		}

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textLog = new System.Windows.Forms.TextBox();
            this.bClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textLog
            // 
            this.textLog.Location = new System.Drawing.Point(8, 8);
            this.textLog.Multiline = true;
            this.textLog.Name = "textLog";
            this.textLog.ReadOnly = true;
            this.textLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textLog.Size = new System.Drawing.Size(464, 296);
            this.textLog.TabIndex = 0;
            this.textLog.WordWrap = false;
            // 
            // bClose
            // 
            this.bClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.bClose.Location = new System.Drawing.Point(397, 312);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 24);
            this.bClose.TabIndex = 1;
            this.bClose.Text = "Close";
            // 
            // FormLog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.bClose;
            this.ClientSize = new System.Drawing.Size(480, 344);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.textLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "FormLog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Setup log - Evvilix Application Server";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
    }
}
