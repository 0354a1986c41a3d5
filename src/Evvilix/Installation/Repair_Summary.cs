namespace Evvilix.Installation
{
	/// <summary>
	/// What a repair is about to do; the link edits the mail server first.
	/// </summary>
	public class Repair_Summary : Evvilix.Installation.Generic_Summary
	{
		public Repair_Summary()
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
			// Repair_Summary
			// 
			linkSmtp.Visible = true;
			Header = "Ready to repair";
			Name = "Repair_Summary";
			Summary = "Click Repair to repair Evvilix Application Server";
		}
		#endregion

		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				Main.SetPreviousControl("Repair_Welcome");
				Main.SetNextControl("Repair_Progress", "Repair");

				labelInfo.Text = "Setup will copy the files of the application server again and keep the user and server configuration."
					+ "\n\nInstall folder:\n    " + Main.Installer.DestFolder
					+ "\n\nOutgoing mail server:\n    " + Main.Installer.SmtpServer + ":" + Main.Installer.SmtpPort;
			}
			return true;
		}
	}
}
