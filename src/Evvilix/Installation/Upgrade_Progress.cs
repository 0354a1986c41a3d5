namespace Evvilix.Installation
{
	/// <summary>
	/// Runs FusionInstaller.Upgrade() and shows its progress.
	/// </summary>
	public class Upgrade_Progress : Evvilix.Installation.Generic_Progress
	{
		public Upgrade_Progress()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		protected override bool RunOperation()
		{
			Main.Installer.Upgrade();
			return true;
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// Upgrade_Progress
			// 
			Header = "Upgrading Evvilix Application Server";
			Name = "Upgrade_Progress";
			Summary = "Please wait while setup upgrades the application server.";
		}
		#endregion
	}
}
