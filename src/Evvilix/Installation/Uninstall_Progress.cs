namespace Evvilix.Installation
{
	/// <summary>
	/// Runs FusionInstaller.Uninstall() and shows its progress.
	/// </summary>
	public class Uninstall_Progress : Evvilix.Installation.Generic_Progress
	{
		public Uninstall_Progress()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			FinalControl = "Uninstall_Final";
		}

		protected override bool RunOperation()
		{
			return Main.Installer.Uninstall();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// Uninstall_Progress
			// 
			Header = "Removing Evvilix Application Server";
			Name = "Uninstall_Progress";
			Summary = "Please wait while setup removes the application server.";
		}
		#endregion
	}
}
