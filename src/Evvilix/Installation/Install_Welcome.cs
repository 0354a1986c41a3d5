using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// First page of a fresh install: the folder the application server is installed into.
	/// </summary>
	public class Install_Welcome : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox DestFolder;

		public Install_Welcome()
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
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			DestFolder = new System.Windows.Forms.TextBox();
			SuspendLayout();
			// 
			// label1
			// 
			label1.FlatStyle = FlatStyle.System;
			label1.Location = new System.Drawing.Point(24, 16);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(432, 48);
			label1.TabIndex = 0;
			label1.Text = "Setup will install Evvilix Application Server on this computer and register it as the Windows service \"Evvilix Fusion Service\".";
			// 
			// label2
			// 
			label2.FlatStyle = FlatStyle.System;
			label2.Location = new System.Drawing.Point(24, 80);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(432, 16);
			label2.TabIndex = 1;
			label2.Text = "Install folder (leave it blank for the default folder)";
			// 
			// DestFolder
			// 
			DestFolder.Location = new System.Drawing.Point(24, 100);
			DestFolder.Name = "DestFolder";
			DestFolder.Size = new System.Drawing.Size(432, 20);
			DestFolder.TabIndex = 2;
			// 
			// Install_Welcome
			// 
			Controls.Add(DestFolder);
			Controls.Add(label2);
			Controls.Add(label1);
			Header = "Welcome to Evvilix Application Server Setup";
			Location = new System.Drawing.Point(0, 0);
			Name = "Install_Welcome";
			Summary = "Choose the install folder";
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion

		/// <summary>
		/// The folder is written back on leaving; the installer turns a blank one into the default.
		/// </summary>
		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				Main.SetPreviousControl(null);
				Main.SetNextControl("Smtp_Config");
				DestFolder.Text = Main.Installer.DestFolder;
			}
			else if (ControlState.Inactive == state)
			{
				Main.Installer.DestFolder = DestFolder.Text;
			}
			return true;
		}
	}
}
