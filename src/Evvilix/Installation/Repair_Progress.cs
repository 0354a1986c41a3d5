namespace Evvilix.Installation
{
	/// <summary>
	/// Runs FusionInstaller.Upgrade() and shows its progress.
	/// </summary>
	public class Repair_Progress : Evvilix.Installation.Generic_Progress
	{
		public Repair_Progress()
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
			// Repair_Progress
			// 
			Header = "Repairing Evvilix Application Server";
			Name = "Repair_Progress";
			Summary = "Please wait while setup repairs the application server.";
		}
		#endregion
	}
}
