namespace Evvilix.Installation
{
	/// <summary>
	/// What an upgrade is about to do; the link edits the mail server first.
	/// </summary>
	public class Upgrade_Summary : Evvilix.Installation.Generic_Summary
	{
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
			// 
			// Upgrade_Summary
			// 
			linkSmtp.Visible = true;
			Header = "Ready to upgrade";
			Name = "Upgrade_Summary";
			Summary = "Click Upgrade to upgrade Evvilix Application Server";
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
	}
}
