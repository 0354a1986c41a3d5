/*
 * Shows the wizard's closing page and switches its heading, text and image between success and
 * failure. Navigate reads Main.InstallState each time the page is navigated to, so the page shows
 * whatever outcome was recorded before it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// Summary description for Generic_Final.
	/// </summary>
	public class Generic_Final : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.PictureBox successImage;
		private System.Windows.Forms.PictureBox errorImage;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Generic_Final()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// The error image stays hidden until Navigate sees a failed installation.
			errorImage.Visible = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Generic_Final));
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            successImage = new System.Windows.Forms.PictureBox();
            errorImage = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(successImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(errorImage)).BeginInit();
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
            label1.Text = "Setup Completed / Failed";
            // 
            // label2
            // 
            label2.FlatStyle = FlatStyle.System;
            label2.Location = new System.Drawing.Point(24, 56);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(384, 56);
            label2.TabIndex = 1;
            label2.Text = "Setup has successfully installed Evvilix Application Server. Click Finish to exit setup.";
            // 
            // successImage
            // 
            successImage.Image = (Image)resources.GetObject("successImage.Image");
            successImage.Location = new System.Drawing.Point(344, 96);
            successImage.Name = "successImage";
            successImage.Size = new System.Drawing.Size(128, 128);
            successImage.SizeMode = PictureBoxSizeMode.Zoom;
            successImage.TabIndex = 8;
            successImage.TabStop = false;
            // 
            // errorImage
            // 
            errorImage.Image = (Image)resources.GetObject("errorImage.Image");
            errorImage.Location = new System.Drawing.Point(196, 96);
            errorImage.Name = "errorImage";
            errorImage.Size = new System.Drawing.Size(128, 128);
            errorImage.SizeMode = PictureBoxSizeMode.Zoom;
            errorImage.TabIndex = 9;
            errorImage.TabStop = false;
            errorImage.Visible = false;
            // 
            // Generic_Final
            // 
            Controls.Add(errorImage);
            Controls.Add(successImage);
            Controls.Add(label2);
            Controls.Add(label1);
            Header = "Setup completed";
            Location = new System.Drawing.Point(0, 0);
            Name = "Generic_Final";
			this.Load += new System.EventHandler(this.Generic_Final_Load);
            ((System.ComponentModel.ISupportInitialize)(successImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(errorImage)).EndInit();
            ResumeLayout(false);
		}
		#endregion

		public override bool Navigate(object sender, ControlState state)
		{
            // The state argument is not checked, so this swap runs on every navigation. Any state
            // other than the two finished ones leaves the designer text "Setup Completed / Failed"
            // and the success image as they are.
            if (Main.InstallState == InstallState.FinishedOk)
            {
                errorImage.Visible = false;
                successImage.Visible = true;
                label1.Text = "Setup completed successfully";
                label2.Text = "Setup has successfully installed Evvilix Application Server. Click Finish to exit setup.";
            }
            else if (Main.InstallState == InstallState.FinishedError)
            {
                successImage.Visible = false;
                errorImage.Visible = true;
                // The designer places the error image at (196, 96). Moving it to the success
                // image's (344, 96) shows it in the same spot.
                errorImage.Location = successImage.Location;
                label1.Text = "Setup failed";
                label2.Text = "Setup has failed to install the Evvilix Application Server.\n\nClick Finish to exit setup, or View Details for more information.";
            }
			return true;
		}

		private void Generic_Final_Load(object sender, System.EventArgs e)
		{
		
		}
	}
}
