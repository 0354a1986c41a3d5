/*
 * Runs the installer's prerequisite check on a background worker when the page becomes active. It
 * shows the status text and percentage as they arrive, then picks the next wizard page from the
 * result. A failed check leaves the user on this page with the message and an alert icon.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using Evvilix.Sys;

namespace Evvilix.Installation
{
	/// <summary>
	/// Summary description for Prerequisites.
	/// </summary>
	public class Prerequisites : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.PictureBox pictureInstall;
		private System.Windows.Forms.PictureBox pictureAlert;
		private System.Windows.Forms.LinkLabel linkBrowser;
		private System.ComponentModel.BackgroundWorker myBackgroundWorker;
		private System.Windows.Forms.ProgressBar progressBar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Prerequisites()
		{
			// This call is required by the Windows.Forms Designer.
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Prerequisites));
            labelInfo = new System.Windows.Forms.Label();
            progressBar = new System.Windows.Forms.ProgressBar();
            pictureInstall = new System.Windows.Forms.PictureBox();
            pictureAlert = new System.Windows.Forms.PictureBox();
            linkBrowser = new System.Windows.Forms.LinkLabel();
            myBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(pictureInstall)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pictureAlert)).BeginInit();
            SuspendLayout();
            // 
            // labelInfo
            // 
            labelInfo.FlatStyle = FlatStyle.System;
            labelInfo.Location = new System.Drawing.Point(64, 80);
            labelInfo.Name = "labelInfo";
            labelInfo.Size = new System.Drawing.Size(328, 32);
            labelInfo.TabIndex = 0;
            labelInfo.Text = "The setup is collecting required information in order to guide you through installa" +
                "tion.";
            labelInfo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // progressBar
            // 
            progressBar.Location = new System.Drawing.Point(16, 128);
            progressBar.Name = "progressBar";
            progressBar.Size = new System.Drawing.Size(448, 16);
            progressBar.TabIndex = 1;
            // 
            // pictureInstall
            // 
            pictureInstall.Image = (Image)resources.GetObject("pictureInstall.Image");
            pictureInstall.Location = new System.Drawing.Point(16, 80);
            pictureInstall.Name = "pictureInstall";
            pictureInstall.Size = new System.Drawing.Size(32, 32);
            pictureInstall.TabIndex = 2;
            pictureInstall.TabStop = false;
            // 
            // pictureAlert
            // 
            pictureAlert.Image = (Image)resources.GetObject("pictureAlert.Image");
            pictureAlert.Location = new System.Drawing.Point(16, 80);
            pictureAlert.Name = "pictureAlert";
            pictureAlert.Size = new System.Drawing.Size(32, 32);
            pictureAlert.TabIndex = 3;
            pictureAlert.TabStop = false;
            // 
            // linkBrowser
            // 
            linkBrowser.Location = new System.Drawing.Point(312, 224);
            linkBrowser.Name = "linkBrowser";
            linkBrowser.Size = new System.Drawing.Size(160, 16);
            linkBrowser.TabIndex = 4;
            linkBrowser.TabStop = true;
            linkBrowser.Text = "http://download.microsoft.com";
            linkBrowser.LinkClicked += new LinkLabelLinkClickedEventHandler(linkBrowser_LinkClicked);
            // 
            // myBackgroundWorker
            // 
            myBackgroundWorker.WorkerReportsProgress = true;
            myBackgroundWorker.DoWork += new DoWorkEventHandler(myBackgroundWorker_DoWork);
            myBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myBackgroundWorker_RunWorkerCompleted);
            myBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(myBackgroundWorker_ProgressChanged);
            // 
            // Prerequisites
            // 
            BackColor = System.Drawing.SystemColors.Control;
            Controls.Add(linkBrowser);
            Controls.Add(pictureInstall);
            Controls.Add(progressBar);
            Controls.Add(labelInfo);
            Controls.Add(pictureAlert);
            Header = "Gathering information";
            Location = new System.Drawing.Point(0, 0);
            Name = "Prerequisites";
            ((System.ComponentModel.ISupportInitialize)(pictureInstall)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pictureAlert)).EndInit();
            ResumeLayout(false);
		}
		#endregion

		private void linkBrowser_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				ProcessStartInfo procStartInfo = new ProcessStartInfo();
				procStartInfo.FileName = linkBrowser.Text;
				Process.Start(procStartInfo);
			}
			catch 
			{ 
			}
		}

		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				linkBrowser.Visible = false;
				// Start the non-blocking startup
				myBackgroundWorker.RunWorkerAsync();
			}

			return true;
		}

		private void StatusChanged(object sender, System.EventArgs e)
		{
			// ReportProgress raises ProgressChanged on the thread that started the worker, here
			// the UI thread through Navigate, so the controls are updated there.
			myBackgroundWorker.ReportProgress(Main.Installer.InstallProgress, Main.Installer.InstallStatus);
		}

		private void myBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			try
			{
				// Subscribing before the call lets each status change raised during the check
				// reach the progress bar.
				Main.Installer.StatusChanged +=new InstallerStatusEventHandler(StatusChanged);
				e.Result = Main.Installer.Prerequisites();
			}
			catch (InvalidVersionException x)
			{
				// Storing the version error as the result keeps e.Error null. The completion
				// handler uses that to tell it apart from other failures.
				e.Result = x;
			}
			finally
			{
				// A new delegate with the same target and method compares equal, so this detaches
				// the handler after success and failure alike.
				Main.Installer.StatusChanged -= new InstallerStatusEventHandler(StatusChanged);
			}
		}

		private void myBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			// The value must lie within the bar's Minimum and Maximum, 0 to 100 as the designer
			// leaves them, or the setter throws.
			progressBar.Value = e.ProgressPercentage;
			labelInfo.Text = (string)e.UserState;
		}

		/// <summary>
		/// There are three outcomes. An InvalidVersionException shows its message, the download
		/// link and the alert icon, and reports completion through InstallationCompleted(false,
		/// true); any other error of the check does the same without the link. A false result
		/// starts a fresh install. A true result means an existing installation was found.
		/// </summary>
		private void myBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Error is tested first because reading Result after a worker exception throws, and
			// the || stops before Result is touched.
			if (e.Error != null || (e.Result != null && e.Result is Exception))
			{
				linkBrowser.Visible = e.Error == null;
				labelInfo.Text = (e.Error ?? (Exception)e.Result).Message;
				progressBar.Value = progressBar.Minimum;
				// pictureAlert and pictureInstall share the location (16, 80), so bringing the
				// alert forward covers the install icon.
				pictureAlert.BringToFront();
				Main.InstallationCompleted(false, true);
			}
			else if (!((bool)e.Result))
			{
                Main.SetCurrentControl("Install_Welcome");
			}
			else
			{
				labelInfo.Text = "Previous installation detected " + Main.Installer.DestFolder;

                // Only equal file versions lead to repair. Any difference, whether the source is
                // newer or older than the installed copy, leads to upgrade.
                if (Main.Installer.SourceVersion.FileVersion == Main.Installer.InstalledVersion.FileVersion)
                    Main.SetCurrentControl("Repair_Welcome");
                else
                    Main.SetCurrentControl("Upgrade_Welcome");
			}
		}
	}
}
