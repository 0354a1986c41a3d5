namespace Evvilix.Installation
{
	/// <summary>
	/// Says what removing the application server deletes.
	/// </summary>
	public class Uninstall_Options : Evvilix.Installation.Generic_Summary
	{
		public Uninstall_Options()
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
			// Uninstall_Options
			// 
			Header = "Remove Evvilix Application Server";
			Name = "Uninstall_Options";
			Summary = "Click Remove to uninstall the application server";
		}
		#endregion

		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				Main.SetPreviousControl("Repair_Welcome");
				Main.SetNextControl("Uninstall_Progress", "Remove");

				labelInfo.Text = "Setup will stop and remove the service \"Evvilix Fusion Service\" and delete from\n    " + Main.Installer.DestFolder
					+ "\n\n- the files it installed there\n- the Log and Evvilix.Messaging folders\n- the backup of the last upgrade";
			}
			return true;
		}
	}
}
