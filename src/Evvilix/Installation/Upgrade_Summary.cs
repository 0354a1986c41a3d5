using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// What an upgrade is about to do; the link edits the mail server first.
	/// </summary>
	public class Upgrade_Summary : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.LinkLabel linkSmtp;

		public Upgrade_Summary()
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
			linkSmtp.LinkClicked += new LinkLabelLinkClickedEventHandler(linkSmtp_LinkClicked);
			// 
			// Upgrade_Summary
			// 
			Controls.Add(linkSmtp);
			Controls.Add(labelInfo);
			Header = "Ready to upgrade";
			Location = new System.Drawing.Point(0, 0);
			Name = "Upgrade_Summary";
			Summary = "Click Upgrade to upgrade Evvilix Application Server";
			ResumeLayout(false);
		}
		#endregion

		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				Main.SetPreviousControl("Upgrade_Welcome");
				Main.SetNextControl("Upgrade_Progress", "Upgrade");

				FusionInstaller installer = Main.Installer;
				labelInfo.Text = "Installed version: " + installer.InstalledVersion.FileVersion
					+ "\nNew version: " + installer.SourceVersion.FileVersion
					+ "\n\nInstall folder:\n    " + installer.DestFolder
					+ "\n\nOutgoing mail server:\n    " + installer.SmtpServer + ":" + installer.SmtpPort;
			}
			return true;
		}

		private void linkSmtp_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Main.SetCurrentControl("Smtp_Config");
		}
	}
}
