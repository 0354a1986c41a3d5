/*
 * Collects the outgoing mail server settings and copies each field into Main.Installer when the
 * user leaves it. The Test button runs Installer.TestSmtp on a background worker with the typed
 * test and sender addresses. Installer status text is shown in a panel below the form, and Back
 * and Next stay disabled while the test runs. Navigate chooses where Back and Next lead from the
 * name of the page that activated this one, so the same page serves the install, upgrade and
 * repair paths.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Convert;

namespace Evvilix.Installation
{
	/// <summary>
	/// Summary description for Smtp_Config.
	/// </summary>
	public class Smtp_Config : Evvilix.Installation.BaseControl
	{
		private bool _operationResult;
		private System.Windows.Forms.Button buttonTest;
		private System.Windows.Forms.TextBox DestinationAddress;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label labelSummary;
		private System.Windows.Forms.Label lDomain;
		private System.ComponentModel.BackgroundWorker myBackgroundWorker;
		private System.Windows.Forms.Panel panelConnect;
		private System.Windows.Forms.TextBox Password;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.TextBox SenderAddress;
		private System.Windows.Forms.TextBox SmtpAddress;
		private System.Windows.Forms.TextBox SmtpPort;
		private System.Windows.Forms.TextBox UserName;
		private System.Windows.Forms.Label UserNameLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Smtp_Config()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public override bool Navigate(object sender, ControlState state)
		{
			if (state == ControlState.Active)
            {
				// sender.ToString() gives the page's Name because BaseControl overrides ToString,
				// so these strings must match the page names.
				if (sender.ToString() == "Upgrade_Summary")
				{
                    // When the user comes from a summary page, Back and Next both return to it, so
                    // this page acts as an edit step within that summary.
                    Main.SetPreviousControl("Upgrade_Summary");
                    Main.SetNextControl("Upgrade_Summary");
				}
                else if (sender.ToString() == "Repair_Summary")
                {
                    Main.SetPreviousControl("Repair_Summary");
                    Main.SetNextControl("Repair_Summary");
                }
				else 
				{
                    Main.SetPreviousControl("Install_Welcome");
                    Main.SetNextControl("Install_Account");
				}

				// Reloading from Installer replaces the designer defaults "25" and "localhost"
				// with the stored values on each activation.
				SmtpPort.Text	 = Main.Installer.SmtpPort.ToString(); 
				SmtpAddress.Text = Main.Installer.SmtpServer;			
			}

			// The panel is hidden on every navigation, whatever the state, so the result of an
			// earlier test is not shown on return.
			panelConnect.Hide();

			return true;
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

		private void buttonTest_Click(object sender, System.EventArgs e)
		{
			// A second RunWorkerAsync while the worker runs would throw, so repeated clicks are
			// ignored.
			if (myBackgroundWorker.IsBusy)
				return;

			Main.BackButton.Enabled = false;
			Main.NextButton.Enabled = false;
		
			// Cleared so that only this test's status messages appear.
			labelSummary.Text = "";
			panelConnect.Show();

			// Back and Next are enabled again when the test completes.
			myBackgroundWorker.RunWorkerAsync();
		}

		private void StatusChanged(object sender, System.EventArgs e)
		{
			// Only the status text is shown here, so the percentage is passed as 0.
			myBackgroundWorker.ReportProgress(0, Main.Installer.InstallStatus);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Smtp_Config));
            groupBox1 = new System.Windows.Forms.GroupBox();
            SenderAddress = new System.Windows.Forms.TextBox();
            label5 = new System.Windows.Forms.Label();
            SmtpPort = new System.Windows.Forms.TextBox();
            buttonTest = new System.Windows.Forms.Button();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            label3 = new System.Windows.Forms.Label();
            lDomain = new System.Windows.Forms.Label();
            DestinationAddress = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            SmtpAddress = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            panelConnect = new System.Windows.Forms.Panel();
            labelSummary = new System.Windows.Forms.Label();
            myBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            label4 = new System.Windows.Forms.Label();
            UserNameLabel = new System.Windows.Forms.Label();
            Password = new System.Windows.Forms.TextBox();
            UserName = new System.Windows.Forms.TextBox();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            panelConnect.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(UserNameLabel);
            groupBox1.Controls.Add(Password);
            groupBox1.Controls.Add(UserName);
            groupBox1.Controls.Add(SenderAddress);
            groupBox1.Controls.Add(label5);
            groupBox1.Controls.Add(SmtpPort);
            groupBox1.Controls.Add(buttonTest);
            groupBox1.Controls.Add(pictureBox1);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(lDomain);
            groupBox1.Controls.Add(DestinationAddress);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(SmtpAddress);
            groupBox1.Controls.Add(label2);
            groupBox1.FlatStyle = FlatStyle.System;
            groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            groupBox1.Location = new System.Drawing.Point(16, 8);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(448, 194);
            groupBox1.TabIndex = 16;
            groupBox1.TabStop = false;
            groupBox1.Text = " Outgoing mail server ";
            // 
            // SenderAddress
            // 
			SenderAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			SenderAddress.ImeMode = ImeMode.NoControl;
			SenderAddress.Location = new System.Drawing.Point(172, 169);
			SenderAddress.MaxLength = 256;
			SenderAddress.Name = "SenderAddress";
			SenderAddress.Size = new System.Drawing.Size(184, 20);
			SenderAddress.TabIndex = 21;
            // 
            // label5
            // 
            label5.FlatStyle = FlatStyle.System;
			label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label5.Location = new System.Drawing.Point(52, 172);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(112, 16);
            label5.TabIndex = 22;
            label5.Text = "Sender email address";
            label5.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // SmtpPort
            // 
			SmtpPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			SmtpPort.Location = new System.Drawing.Point(324, 73);
            SmtpPort.MaxLength = 5;
            SmtpPort.Name = "SmtpPort";
            SmtpPort.Size = new System.Drawing.Size(32, 20);
            SmtpPort.TabIndex = 19;
            SmtpPort.Text = "25";
            SmtpPort.Leave += new System.EventHandler(SmtpPort_Leave);
            // 
            // buttonTest
            // 
			buttonTest.FlatStyle = FlatStyle.System;
			buttonTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			buttonTest.Location = new System.Drawing.Point(367, 166);
            buttonTest.Name = "buttonTest";
            buttonTest.Size = new System.Drawing.Size(75, 23);
            buttonTest.TabIndex = 18;
            buttonTest.Text = "Test";
            buttonTest.Click += new System.EventHandler(buttonTest_Click);
            // 
            // pictureBox1
            // 
            pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new System.Drawing.Point(5, 24);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(40, 32);
            pictureBox1.TabIndex = 16;
            pictureBox1.TabStop = false;
            // 
            // label3
            // 
            label3.FlatStyle = FlatStyle.System;
			label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label3.Location = new System.Drawing.Point(52, 24);
            label3.Name = "label3";
			label3.Size = new System.Drawing.Size(380, 40);
            label3.TabIndex = 15;
            label3.Text = resources.GetString("label3.Text");
            // 
            // lDomain
            // 
            lDomain.FlatStyle = FlatStyle.System;
			lDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lDomain.Location = new System.Drawing.Point(52, 75);
            lDomain.Name = "lDomain";
            lDomain.Size = new System.Drawing.Size(112, 16);
            lDomain.TabIndex = 11;
            lDomain.Text = "Smtp server address";
            lDomain.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // DestinationAddress
            // 
			DestinationAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			DestinationAddress.ImeMode = ImeMode.NoControl;
			DestinationAddress.Location = new System.Drawing.Point(172, 145);
			DestinationAddress.MaxLength = 256;
            DestinationAddress.Name = "DestinationAddress";
            DestinationAddress.Size = new System.Drawing.Size(184, 20);
            DestinationAddress.TabIndex = 10;
            // 
            // label1
            // 
            label1.FlatStyle = FlatStyle.System;
			label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(52, 148);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(112, 16);
            label1.TabIndex = 12;
            label1.Text = "Test email address";
            label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // SmtpAddress
            // 
			SmtpAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			SmtpAddress.Location = new System.Drawing.Point(172, 73);
			SmtpAddress.MaxLength = 256;
            SmtpAddress.Name = "SmtpAddress";
            SmtpAddress.Size = new System.Drawing.Size(144, 20);
            SmtpAddress.TabIndex = 9;
            SmtpAddress.Text = "localhost";
            SmtpAddress.Leave += new System.EventHandler(SmtpAddress_Leave);
            // 
            // label2
            // 
			label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			label2.Location = new System.Drawing.Point(316, 76);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(8, 16);
            label2.TabIndex = 20;
            label2.Text = ":";
            // 
            // panelConnect
            // 
            panelConnect.Controls.Add(labelSummary);
            panelConnect.Location = new System.Drawing.Point(16, 205);
            panelConnect.Name = "panelConnect";
            panelConnect.Size = new System.Drawing.Size(448, 51);
            panelConnect.TabIndex = 17;
            // 
            // labelSummary
            // 
            labelSummary.Location = new System.Drawing.Point(3, 0);
            labelSummary.Name = "labelSummary";
            labelSummary.Size = new System.Drawing.Size(442, 45);
            labelSummary.TabIndex = 27;
            labelSummary.Text = "label2";
            // 
            // myBackgroundWorker
            // 
            myBackgroundWorker.WorkerReportsProgress = true;
            myBackgroundWorker.DoWork += new DoWorkEventHandler(myBackgroundWorker_DoWork);
            myBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myBackgroundWorker_RunWorkerCompleted);
            myBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(myBackgroundWorker_ProgressChanged);
            // 
            // label4
            // 
			label4.FlatStyle = FlatStyle.System;
			label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label4.Location = new System.Drawing.Point(52, 122);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(112, 16);
            label4.TabIndex = 30;
            label4.Text = "Password";
            label4.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // UserNameLabel
            // 
			UserNameLabel.FlatStyle = FlatStyle.System;
			UserNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            UserNameLabel.Location = new System.Drawing.Point(52, 98);
            UserNameLabel.Name = "UserNameLabel";
            UserNameLabel.Size = new System.Drawing.Size(112, 16);
            UserNameLabel.TabIndex = 29;
            UserNameLabel.Text = "User name";
            UserNameLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // Password
            // 
            Password.Location = new System.Drawing.Point(172, 121);
            Password.Name = "Password";
            Password.Size = new System.Drawing.Size(184, 20);
            Password.TabIndex = 28;
            Password.Leave += new System.EventHandler(Password_Leave);
            // 
            // UserName
            // 
            UserName.Location = new System.Drawing.Point(172, 97);
            UserName.Name = "UserName";
            UserName.Size = new System.Drawing.Size(184, 20);
            UserName.TabIndex = 27;
            UserName.Leave += new System.EventHandler(UserName_Leave);
            // 
            // Smtp_Config
            // 
            Controls.Add(panelConnect);
            Controls.Add(groupBox1);
            Header = "Server configuration";
            Location = new System.Drawing.Point(0, 0);
            Name = "Smtp_Config";
            Summary = "Outgoing mail server";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            panelConnect.ResumeLayout(false);
            ResumeLayout(false);
		}
		#endregion

		private void SmtpAddress_Leave(object sender, System.EventArgs e)
		{
			Main.Installer.SmtpServer = SmtpAddress.Text;
		}

		private void SmtpPort_Leave(object sender, System.EventArgs e)
		{
			Main.Installer.SmtpPort = SmtpPort.Text.Convert<int>(25);
			// Writing the stored number back makes the box show exactly what Installer holds after
			// conversion, not the raw typed text.
			SmtpPort.Text	 = Main.Installer.SmtpPort.ToString(); 
		}

		/// <summary>
		/// SSL is tried first and is recorded as enabled only if it succeeds. Otherwise the test is
		/// repeated without SSL, and SSL is recorded as disabled if that succeeds. The outcome
		/// stays in _operationResult for the completion handler.
		/// </summary>
		private void myBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{			
			Main.Installer.StatusChanged +=new InstallerStatusEventHandler(StatusChanged);
			// The test and sender addresses go straight from the text boxes to TestSmtp. Only the
			// server, port and credentials are kept in Installer, through the Leave handlers.
			_operationResult = Main.Installer.TestSmtp(DestinationAddress.Text, SenderAddress.Text, UserName.Text, Password.Text, true);
			if (_operationResult)
			{
				Main.Installer.SmtpEnableSsl = true;
			}
			else
			{
				_operationResult = Main.Installer.TestSmtp(DestinationAddress.Text, SenderAddress.Text, UserName.Text, Password.Text, false);
				// If both attempts fail, SmtpEnableSsl keeps whatever value it had before.
				if (_operationResult)
					Main.Installer.SmtpEnableSsl = false;
			}
			Main.Installer.StatusChanged -= new InstallerStatusEventHandler(StatusChanged);
		}

		private void myBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			labelSummary.Text = (string)e.UserState;
		}

		private void myBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Both buttons are re-enabled whether or not the test succeeded.
			Main.NextButton.Enabled = true;
			Main.BackButton.Enabled = true;

			if (_operationResult)
			{
			}
		}

		private void UserName_Leave(object sender, System.EventArgs e)
		{
			Main.Installer.SmtpUserName = UserName.Text;
		}

		private void Password_Leave(object sender, System.EventArgs e)
		{
			Main.Installer.SmtpPassword = Password.Text;
		}
	}
}
