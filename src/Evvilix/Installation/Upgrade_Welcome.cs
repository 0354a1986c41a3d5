using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// First page when another version of the application server is installed.
	/// </summary>
	public class Upgrade_Welcome : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label labelInfo;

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
			// Upgrade_Welcome
			// 
			Controls.Add(labelInfo);
			Header = "Welcome to Evvilix Application Server Setup";
			Location = new System.Drawing.Point(0, 0);
			Name = "Upgrade_Welcome";
			Summary = "Another version of the application server is installed";
			ResumeLayout(false);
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
