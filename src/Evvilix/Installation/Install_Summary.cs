using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// What a fresh install is about to do.
	/// </summary>
	public class Install_Summary : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label labelInfo;

		public Install_Summary()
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
			SuspendLayout();
			// 
			// labelInfo
			// 
			labelInfo.FlatStyle = FlatStyle.System;
			labelInfo.Location = new System.Drawing.Point(24, 16);
			labelInfo.Name = "labelInfo";
			labelInfo.Size = new System.Drawing.Size(432, 200);
			labelInfo.TabIndex = 0;
			// 
			// Install_Summary
			// 
			Controls.Add(labelInfo);
			Header = "Ready to install";
			Location = new System.Drawing.Point(0, 0);
			Name = "Install_Summary";
			Summary = "Click Install to install Evvilix Application Server";
			ResumeLayout(false);
		}
		#endregion

		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				Main.SetPreviousControl("Install_Account");
				Main.SetNextControl("Install_Progress", "Install");

				FusionInstaller installer = Main.Installer;
				labelInfo.Text = "Install folder:\n    " + installer.DestFolder
					+ "\n\nOutgoing mail server:\n    " + installer.SmtpServer + ":" + installer.SmtpPort
					+ "\n\nService account:\n    " + installer.UserDomain + "\\" + installer.UserAcount;
			}
			return true;
		}
	}
}
