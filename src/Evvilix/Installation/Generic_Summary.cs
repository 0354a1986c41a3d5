using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// Base of the pages that only tell: a text filled in on activation, and a link to the mail
	/// server page that the summaries of an upgrade or a repair show.
	/// </summary>
	public class Generic_Summary : Evvilix.Installation.BaseControl
	{
		protected System.Windows.Forms.Label labelInfo;
		protected System.Windows.Forms.LinkLabel linkSmtp;

		public Generic_Summary()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			labelInfo = new System.Windows.Forms.Label();
			linkSmtp = new System.Windows.Forms.LinkLabel();
			SuspendLayout();
			// 
			// labelInfo
			// 
			labelInfo.FlatStyle = FlatStyle.System;
			labelInfo.Location = new System.Drawing.Point(24, 16);
			labelInfo.Name = "labelInfo";
			labelInfo.Size = new System.Drawing.Size(432, 176);
			labelInfo.TabIndex = 0;
			// 
			// linkSmtp
			// 
			linkSmtp.Location = new System.Drawing.Point(24, 200);
			linkSmtp.Name = "linkSmtp";
			linkSmtp.Size = new System.Drawing.Size(432, 16);
			linkSmtp.TabIndex = 1;
			linkSmtp.TabStop = true;
			linkSmtp.Text = "Change the outgoing mail server";
			linkSmtp.Visible = false;
			linkSmtp.LinkClicked += new LinkLabelLinkClickedEventHandler(linkSmtp_LinkClicked);
			// 
			// Generic_Summary
			// 
			Controls.Add(linkSmtp);
			Controls.Add(labelInfo);
			Location = new System.Drawing.Point(0, 0);
			Name = "Generic_Summary";
			ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Smtp_Config returns to this page, since it is the sender.
		/// </summary>
		private void linkSmtp_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Main.SetCurrentControl("Smtp_Config");
		}
	}
}
