/*
 * First page shown when this version is already installed: two radio buttons choose between repair
 * and removal, and the choice decides where Next leads (Repair_Summary or Uninstall_Options). Back
 * is cleared on activation, so no page comes before this one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// First page when the same version is installed: repair it or remove it.
	/// </summary>
	public class Repair_Welcome : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioRepair;
		private System.Windows.Forms.RadioButton radioRemove;

		public Repair_Welcome()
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
			radioRepair = new System.Windows.Forms.RadioButton();
			radioRemove = new System.Windows.Forms.RadioButton();
			SuspendLayout();
			// 
			// label1
			// 
			label1.FlatStyle = FlatStyle.System;
			label1.Location = new System.Drawing.Point(24, 16);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(432, 32);
			label1.TabIndex = 0;
			label1.Text = "This version of Evvilix Application Server is already installed. Choose what setup does.";
			// 
			// radioRepair
			// 
			radioRepair.Checked = true;
			radioRepair.Location = new System.Drawing.Point(40, 64);
			radioRepair.Name = "radioRepair";
			radioRepair.Size = new System.Drawing.Size(400, 24);
			radioRepair.TabIndex = 1;
			radioRepair.TabStop = true;
			radioRepair.Text = "Repair: copy the files again and restart the service";
			radioRepair.CheckedChanged += new System.EventHandler(radio_CheckedChanged);
			// 
			// radioRemove
			// 
			radioRemove.Location = new System.Drawing.Point(40, 96);
			radioRemove.Name = "radioRemove";
			radioRemove.Size = new System.Drawing.Size(400, 24);
			radioRemove.TabIndex = 2;
			radioRemove.Text = "Remove: uninstall the service and delete its files";
			radioRemove.CheckedChanged += new System.EventHandler(radio_CheckedChanged);
			// 
			// Repair_Welcome
			// 
			Controls.Add(radioRemove);
			Controls.Add(radioRepair);
			Controls.Add(label1);
			Header = "Welcome to Evvilix Application Server Setup";
			Location = new System.Drawing.Point(0, 0);
			Name = "Repair_Welcome";
			Summary = "Repair or remove the application server";
			ResumeLayout(false);
		}
		#endregion

		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				Main.SetPreviousControl(null);
				// Calling the handler directly sets Next for the current choice, because no
				// CheckedChanged event fires when the page is shown again with the same button
				// still selected.
				radio_CheckedChanged(this, EventArgs.Empty);
			}
			return true;
		}

		/// <summary>
		/// Next follows the choice.
		/// </summary>
		private void radio_CheckedChanged(object sender, System.EventArgs e)
		{
			if (Main != null)
				Main.SetNextControl(radioRemove.Checked ? "Uninstall_Options" : "Repair_Summary");
		}
	}
}
