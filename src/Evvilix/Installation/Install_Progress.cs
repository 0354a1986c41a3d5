namespace Evvilix.Installation
{
	/// <summary>
	/// Runs FusionInstaller.Install() and shows its progress.
	/// </summary>
	public class Install_Progress : Evvilix.Installation.Generic_Progress
	{
		public Install_Progress()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		protected override bool RunOperation()
		{
			Main.Installer.Install();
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
			// Install_Progress
			// 
			Header = "Installing Evvilix Application Server";
			Name = "Install_Progress";
			Summary = "Please wait while setup installs the application server.";
		}
		#endregion
	}
}
