namespace Evvilix.Installation
{
	/// <summary>
	/// What a fresh install is about to do.
	/// </summary>
	public class Install_Summary : Evvilix.Installation.Generic_Summary
	{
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
			// 
			// Install_Summary
			// 
			Header = "Ready to install";
			Name = "Install_Summary";
			Summary = "Click Install to install Evvilix Application Server";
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
