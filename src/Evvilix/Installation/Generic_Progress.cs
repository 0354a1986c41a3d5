using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// Base of the progress pages: runs the installer operation of the page on a background worker,
	/// shows the installer status, then reports the outcome and moves to the final page.
	/// </summary>
	public abstract class Generic_Progress : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.ComponentModel.BackgroundWorker myBackgroundWorker;

		/// <summary>
		/// The page shown when the operation is over.
		/// </summary>
		protected string FinalControl = "Generic_Final";

		protected Generic_Progress()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Runs the installer operation; false or an exception counts as failure.
		/// </summary>
		protected abstract bool RunOperation();

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			labelStatus = new System.Windows.Forms.Label();
			progressBar = new System.Windows.Forms.ProgressBar();
			myBackgroundWorker = new System.ComponentModel.BackgroundWorker();
			SuspendLayout();
			// 
			// labelStatus
			// 
			labelStatus.FlatStyle = FlatStyle.System;
			labelStatus.Location = new System.Drawing.Point(16, 64);
			labelStatus.Name = "labelStatus";
			labelStatus.Size = new System.Drawing.Size(448, 56);
			labelStatus.TabIndex = 0;
			labelStatus.TextAlign = ContentAlignment.BottomLeft;
			// 
			// progressBar
			// 
			progressBar.Location = new System.Drawing.Point(16, 128);
			progressBar.Name = "progressBar";
			progressBar.Size = new System.Drawing.Size(448, 16);
			progressBar.TabIndex = 1;
			// 
			// myBackgroundWorker
			// 
			myBackgroundWorker.WorkerReportsProgress = true;
			myBackgroundWorker.DoWork += new DoWorkEventHandler(myBackgroundWorker_DoWork);
			myBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myBackgroundWorker_RunWorkerCompleted);
			myBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(myBackgroundWorker_ProgressChanged);
			// 
			// Generic_Progress
			// 
			Controls.Add(progressBar);
			Controls.Add(labelStatus);
			Location = new System.Drawing.Point(0, 0);
			Name = "Generic_Progress";
			ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The operation starts as soon as the page is shown, and no button leads away from it.
		/// </summary>
		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				Main.SetPreviousControl(null);
				Main.SetNextControl(null);
				myBackgroundWorker.RunWorkerAsync();
			}
			return true;
		}

		private void StatusChanged(object sender, System.EventArgs e)
		{
			myBackgroundWorker.ReportProgress(Main.Installer.InstallProgress, Main.Installer.InstallStatus);
		}

		private void myBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			Main.Installer.StatusChanged += new InstallerStatusEventHandler(StatusChanged);
			try
			{
				e.Result = RunOperation();
			}
			catch (Exception x)
			{
				Main.Installer.LogMessage("The operation failed. {0}", x.Message);
				e.Result = false;
			}
			finally
			{
				Main.Installer.StatusChanged -= new InstallerStatusEventHandler(StatusChanged);
			}
		}

		private void myBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			progressBar.Value = e.ProgressPercentage;
			labelStatus.Text = (string)e.UserState;
		}

		private void myBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			Main.InstallationCompleted((bool)e.Result, true);
			Main.SetCurrentControl(FinalControl);
		}
	}
}
