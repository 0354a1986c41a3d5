using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// Says what removing the application server deletes.
	/// </summary>
	public class Uninstall_Options : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label labelInfo;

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
			// Uninstall_Options
			// 
			Controls.Add(labelInfo);
			Header = "Remove Evvilix Application Server";
			Location = new System.Drawing.Point(0, 0);
			Name = "Uninstall_Options";
			Summary = "Click Remove to uninstall the application server";
			ResumeLayout(false);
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
