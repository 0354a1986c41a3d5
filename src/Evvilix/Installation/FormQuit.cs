/*
 * Asks for confirmation before the user quits an unfinished installation. Exit Setup closes the
 * dialog with OK and Resume closes it with Cancel. Resume is also the CancelButton, so pressing
 * Escape means resume.
 */
namespace Evvilix.Installation
{
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

	public class FormQuit : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// The caller treats any result other than OK as continuing the installation.
        /// </summary>
        private System.Windows.Forms.Button bResume;
        private System.Windows.Forms.Button bExitSetup;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

		public FormQuit()
		{
			InitializeComponent();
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

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormQuit));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.bResume = new System.Windows.Forms.Button();
            this.bExitSetup = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(296, 32);
            this.label1.TabIndex = 0;
            this.label1.Text = "Installation is not complete. If you quit the setup program now, the application " +
                "will not be installed.";
            // 
            // label2
            // 
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Location = new System.Drawing.Point(8, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(296, 32);
            this.label2.TabIndex = 1;
            this.label2.Text = "You can run the setup program at a later time to complete the installation";
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label3.Location = new System.Drawing.Point(8, 96);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(296, 32);
            this.label3.TabIndex = 2;
            this.label3.Text = "To continue installing click Resume. To quit the setup program click Exit Setup." +
                "";
            // 
            // bResume
            // 
            this.bResume.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bResume.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.bResume.Location = new System.Drawing.Point(136, 136);
            this.bResume.Name = "bResume";
            this.bResume.Size = new System.Drawing.Size(75, 24);
            this.bResume.TabIndex = 3;
            this.bResume.Text = "Resume";
            // 
            // bExitSetup
            // 
            this.bExitSetup.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bExitSetup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.bExitSetup.Location = new System.Drawing.Point(224, 136);
            this.bExitSetup.Name = "bExitSetup";
            this.bExitSetup.Size = new System.Drawing.Size(75, 24);
            this.bExitSetup.TabIndex = 4;
            this.bExitSetup.Text = "Exit Setup";
            // 
            // FormQuit
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.bResume;
            this.ClientSize = new System.Drawing.Size(312, 171);
            this.Controls.Add(this.bExitSetup);
            this.Controls.Add(this.bResume);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormQuit";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Setup Wizard - Evvilix Application Server";
            this.ResumeLayout(false);

        }
		#endregion
    }
}
