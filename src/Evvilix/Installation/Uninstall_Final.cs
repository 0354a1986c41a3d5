/*
 * Final page of a removal: on every Navigate call, whatever the state argument, it reads the
 * install state and sets the heading and message to success or failure.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// The outcome of removing the application server.
	/// </summary>
	public class Uninstall_Final : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		public Uninstall_Final()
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
			SuspendLayout();
			// 
			// label1
			// 
			label1.FlatStyle = FlatStyle.System;
			label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			label1.Location = new System.Drawing.Point(24, 16);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(384, 23);
			label1.TabIndex = 0;
			label1.Text = "Removal completed / failed";
			// 
			// label2
			// 
			label2.FlatStyle = FlatStyle.System;
			label2.Location = new System.Drawing.Point(24, 56);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(384, 56);
			label2.TabIndex = 1;
			// 
			// Uninstall_Final
			// 
			Controls.Add(label2);
			Controls.Add(label1);
			Header = "Setup completed";
			Location = new System.Drawing.Point(0, 0);
			Name = "Uninstall_Final";
			ResumeLayout(false);
		}
		#endregion

		public override bool Navigate(object sender, ControlState state)
		{
			// Any state other than FinishedOk or FinishedError leaves the designer text "Removal
			// completed / failed" with an empty message below it.
			if (Main.InstallState == InstallState.FinishedOk)
			{
				label1.Text = "Removal completed successfully";
				label2.Text = "Setup has removed Evvilix Application Server. Click Finish to exit setup.";
			}
			else if (Main.InstallState == InstallState.FinishedError)
			{
				label1.Text = "Removal failed";
				label2.Text = "Setup could not remove Evvilix Application Server.\n\nClick Finish to exit setup, or View Details for more information.";
			}
			return true;
		}
	}
}
