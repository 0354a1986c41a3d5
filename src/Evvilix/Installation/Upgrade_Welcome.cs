namespace Evvilix.Installation
{
	/// <summary>
	/// First page when another version of the application server is installed.
	/// </summary>
	public class Upgrade_Welcome : Evvilix.Installation.Generic_Summary
	{
		public Upgrade_Welcome()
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
			// Upgrade_Welcome
			// 
			Header = "Welcome to Evvilix Application Server Setup";
			Name = "Upgrade_Welcome";
			Summary = "Another version of the application server is installed";
		}
		#endregion

		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				Main.SetPreviousControl(null);
				Main.SetNextControl("Upgrade_Summary");

				labelInfo.Text = "Setup will upgrade Evvilix Application Server from version "
					+ Main.Installer.InstalledVersion.FileVersion + " to version " + Main.Installer.SourceVersion.FileVersion
					+ ".\n\nInstall folder:\n    " + Main.Installer.DestFolder
					+ "\n\nThe user and server configuration are kept.";
			}
			return true;
		}
	}
}
