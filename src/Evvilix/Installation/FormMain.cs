/*
 * Runs a wizard-style setup window that hosts a set of page controls and switches between them.
 * The constructor registers each page by its Name, disabled and holding a back-reference to this
 * form. Pages steer navigation by calling SetNextControl, SetPreviousControl and
 * SetCurrentControl, and the Next and Back buttons jump to whatever targets were last set. On
 * load, the form picks the first page from whether the installer reports a source version.
 * InstallationCompleted records the outcome and switches the button row to a Finish state, and
 * closing while the state is InProgress asks the user to confirm.
 */
namespace Evvilix.Installation
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Microsoft.Win32;

    using Evvilix.Sys;

    public class FormMain : Form
    {
        #region Properties

        /// <summary>
        /// Page lookup by Name. The true argument makes keys case-insensitive, so a later page with
        /// the same Name replaces the earlier entry.
        /// </summary>
        private readonly HybridDictionary _Controls;
        private readonly FusionInstaller _Installer;
        private BaseControl _CurrentControl;
        private InstallState _InstallState;
        /// <summary>
        /// Key data held while a key is down on the Next button, read by pages through Keys; it
        /// returns to None on release.
        /// </summary>
        private Keys _Keys;
        private BaseControl _NextControl;
        private BaseControl _PreviousControl;
        public FusionInstaller Installer { get { return _Installer; } }
        public InstallState InstallState { get { return _InstallState; } }
        public Keys Keys { get { return _Keys; } }

        #endregion

        internal System.Windows.Forms.Button BackButton;
        internal System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button DetailsButton;
        private System.Windows.Forms.Panel HeaderPanel;
        private System.Windows.Forms.Label lHeader;
        private System.Windows.Forms.Label lSummary;
        private System.Windows.Forms.Label lVersion;
        internal System.Windows.Forms.Button NextButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBoxHidden;
        private System.Windows.Forms.Panel Separator1;

        #region Methods

        public FormMain()
        {
            InitializeComponent();

            // Must exist before the _AddControl calls below, which register each page in it.
            _Controls = new HybridDictionary(true);
            _Installer = new FusionInstaller();

            _AddControl(new Prerequisites());
            _AddControl(new Generic_Final());
            _AddControl(new Smtp_Config());
           
            _AddControl(new Upgrade_Welcome());
            _AddControl(new Upgrade_Progress());
            _AddControl(new Upgrade_Summary());

            _AddControl(new Repair_Welcome());
            _AddControl(new Repair_Progress());
            _AddControl(new Repair_Summary());

            _AddControl(new Uninstall_Progress());
            _AddControl(new Uninstall_Options());
            _AddControl(new Uninstall_Final());

            _AddControl(new Install_Welcome());
            _AddControl(new Install_Account());
            _AddControl(new Install_Summary());
            _AddControl(new Install_Progress());
         

            this.Closing += FormMain_Closing;
        }


        protected override void Dispose(bool disposing)
        {
            // The installer is disposed only on the managed disposal path.
            if (disposing)
                _Installer.Dispose();

            base.Dispose(disposing);
        }

        private void NextButton_KeyDown(object sender, KeyEventArgs e)
        {
            _Keys = e.KeyData;
        }

        private void NextButton_KeyUp(object sender, KeyEventArgs e)
        {
            _Keys = Keys.None;
        }

        public BaseControl GetControl(string name)
        {
            BaseControl control = null;
            // A null name and a name with no registered page both give null.
            if (name != null)
                control = (BaseControl)_Controls[name];
            return control;
        }

        public BaseControl SetNextControl(BaseControl control, string buttonText)
        {
            // Null or empty text restores the default caption, and a null control disables Next.
            NextButton.Text = string.IsNullOrEmpty(buttonText) ? "Next >" : buttonText;
            NextButton.Enabled = control != null;
            return _NextControl = control;
        }

        public BaseControl SetNextControl(string control)
        {
            return SetNextControl(GetControl(control), null);
        }

        public BaseControl SetNextControl(string control, string buttonText)
        {
            return SetNextControl(GetControl(control), buttonText);
        }

        public BaseControl SetPreviousControl(BaseControl control, string buttonText)
        {
            if (!string.IsNullOrEmpty(buttonText))
                BackButton.Text = buttonText;
            else
                BackButton.Text = "< Back";

            // A null control only disables Back; the target stored earlier stays in
            // _PreviousControl.
            if (control == null)
                BackButton.Enabled = false;
            else
            {
                BackButton.Enabled = true;
                _PreviousControl = control;
            }
            return control;
        }

        public BaseControl SetPreviousControl(string control)
        {
            return SetPreviousControl(GetControl(control), null);
        }

        public BaseControl SetPreviousControl(string control, string buttonText)
        {
            return SetPreviousControl(GetControl(control), buttonText);
        }

        public void SetCurrentControl(string control)
        {
            SetCurrentControl(GetControl(control));
        }

        public void SetCurrentControl(BaseControl control)
        {
            BaseControl leavingControl = _CurrentControl;
            if (_CurrentControl != null)
            {
                // The page being left can veto the switch by returning false from Navigate.
                // Nothing changes then, including the header text.
                if (!_CurrentControl.Navigate(control, ControlState.Inactive)) return;

                // Re-showing the page that is already current skips the disable step; it is
                // enabled again below.
                if (!ReferenceEquals(_CurrentControl, control))
                    _CurrentControl.Enabled = false;
            }

            // A null target still becomes current, leaving no active page and the header text
            // unchanged.
            _CurrentControl = control;
            if (control != null)
            {
                this.lHeader.Text = control.Header;
                this.lSummary.Text = control.Summary;

                // Places the page just under the 72-pixel header panel. Its bottom edge is 72 +
                // 250 = 322, above the gray line at 328 and the buttons at 342.
                control.Location = new Point(0, 72);
                control.Size = new Size(480, 250);
                control.Enabled = true;
                control.BringToFront();
                // The incoming page is told which page it replaced; its return value is ignored.
                control.Navigate(leavingControl, ControlState.Active);
            }
        }

        public void InstallationCompleted(bool success, bool finish)
        {
            // Any finished state stops FormMain_Closing from asking for confirmation, since that
            // check applies only to InProgress.
            _InstallState = success ? InstallState.FinishedOk : InstallState.FinishedError;

            if (finish)
            {
                ButtonCancel.Text = "Finish";
                // View Details is offered only after a failure. Back and Next are hidden, so
                // Cancel, now labelled Finish, is the only way out.
                DetailsButton.Visible = !success;
                DetailsButton.Enabled = !success;

                BackButton.Visible = false;
                NextButton.Visible = false;
            }
        }

        private void _AddControl(BaseControl control)
        {
            if (control == null)
                return;

            // Pages start disabled; SetCurrentControl enables the one it shows.
            control.Enabled = false;
            control.Main = this;
            this.Controls.Add(control);
            _Controls[control.Name] = control;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.BackButton = new System.Windows.Forms.Button();
            this.NextButton = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.lHeader = new System.Windows.Forms.Label();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.lSummary = new System.Windows.Forms.Label();
            this.DetailsButton = new System.Windows.Forms.Button();
            this.lVersion = new System.Windows.Forms.Label();
            this.Separator1 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBoxHidden = new System.Windows.Forms.PictureBox();
            this.HeaderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHidden)).BeginInit();
            this.SuspendLayout();
            // 
            // BackButton
            // 
            this.BackButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.BackButton.Location = new System.Drawing.Point(240, 342);
            this.BackButton.Name = "BackButton";
            this.BackButton.Size = new System.Drawing.Size(72, 23);
            this.BackButton.TabIndex = 91;
            this.BackButton.Text = "< Back";
            this.BackButton.Click += new System.EventHandler(this.BackButton_Click);
            // 
            // NextButton
            // 
            this.NextButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.NextButton.Location = new System.Drawing.Point(312, 342);
            this.NextButton.Name = "NextButton";
            this.NextButton.Size = new System.Drawing.Size(75, 23);
            this.NextButton.TabIndex = 90;
            this.NextButton.Text = "Next >";
            this.NextButton.Click += new System.EventHandler(this.NextButton_Click);
            this.NextButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NextButton_KeyDown);
            this.NextButton.KeyUp += new System.Windows.Forms.KeyEventHandler(this.NextButton_KeyUp);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonCancel.Location = new System.Drawing.Point(400, 342);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.ButtonCancel.TabIndex = 92;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // lHeader
            // 
            this.lHeader.BackColor = System.Drawing.Color.Transparent;
            this.lHeader.Font = new System.Drawing.Font("Lucida Sans Unicode", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lHeader.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lHeader.Location = new System.Drawing.Point(8, 1);
            this.lHeader.Name = "lHeader";
            this.lHeader.Size = new System.Drawing.Size(472, 39);
            this.lHeader.TabIndex = 12;
            this.lHeader.Text = "Welcome to Evvilix Application Server Setup";
            this.lHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HeaderPanel.BackgroundImage")));
            this.HeaderPanel.Controls.Add(this.lHeader);
            this.HeaderPanel.Controls.Add(this.lSummary);
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(480, 72);
            this.HeaderPanel.TabIndex = 13;
            // 
            // lSummary
            // 
            this.lSummary.BackColor = System.Drawing.Color.Transparent;
            this.lSummary.Font = new System.Drawing.Font("Lucida Sans Unicode", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lSummary.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lSummary.Location = new System.Drawing.Point(8, 37);
            this.lSummary.Name = "lSummary";
            this.lSummary.Size = new System.Drawing.Size(472, 32);
            this.lSummary.TabIndex = 13;
            this.lSummary.Text = "Summary comes here";
            this.lSummary.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // DetailsButton
            // 
            this.DetailsButton.Enabled = false;
            this.DetailsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.DetailsButton.Location = new System.Drawing.Point(299, 342);
            this.DetailsButton.Name = "DetailsButton";
            this.DetailsButton.Size = new System.Drawing.Size(88, 23);
            this.DetailsButton.TabIndex = 95;
            this.DetailsButton.Text = "View Details...";
            this.DetailsButton.Click += new System.EventHandler(this.DetailsButton_Click);
            // 
            // lVersion
            // 
            this.lVersion.BackColor = System.Drawing.Color.Transparent;
            this.lVersion.Enabled = false;
            this.lVersion.ForeColor = System.Drawing.Color.Silver;
            this.lVersion.Location = new System.Drawing.Point(10, 342);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(77, 23);
            this.lVersion.TabIndex = 15;
            this.lVersion.Text = "v12.0.238";
            this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Separator1
            // 
            this.Separator1.BackColor = System.Drawing.Color.Black;
            this.Separator1.Location = new System.Drawing.Point(-8, 68);
            this.Separator1.Name = "Separator1";
            this.Separator1.Size = new System.Drawing.Size(512, 1);
            this.Separator1.TabIndex = 96;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Gray;
            this.panel1.Location = new System.Drawing.Point(-9, 328);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(512, 1);
            this.panel1.TabIndex = 97;
            // 
            // pictureBoxHidden
            // 
            this.pictureBoxHidden.Location = new System.Drawing.Point(0, 360);
            this.pictureBoxHidden.Name = "pictureBoxHidden";
            this.pictureBoxHidden.Size = new System.Drawing.Size(8, 16);
            this.pictureBoxHidden.TabIndex = 98;
            this.pictureBoxHidden.TabStop = false;
            this.pictureBoxHidden.Click += new System.EventHandler(this.DetailsButton_Click);
            // 
            // FormMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(480, 373);
            this.Controls.Add(this.pictureBoxHidden);
            this.Controls.Add(this.lVersion);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.BackButton);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.Separator1);
            this.Controls.Add(this.NextButton);
            this.Controls.Add(this.DetailsButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Setup Wizard - Evvilix Application Server";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.HeaderPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHidden)).EndInit();
            this.ResumeLayout(false);

        }


        private void NextButton_Click(object sender, EventArgs e)
        {
            SetCurrentControl(_NextControl);
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            SetCurrentControl(_PreviousControl);
        }

        private void FormMain_Closing(object sender, CancelEventArgs e)
        {
            // FormQuit returns OK only from Exit Setup, so Resume, Escape or closing that dialog
            // keeps this form open.
            if (_InstallState == InstallState.InProgress)
            {
                using (FormQuit quit = new FormQuit())
                    if (quit.ShowDialog(this) != DialogResult.OK)
                        e.Cancel = true;
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Closing goes through FormMain_Closing, so the quit prompt applies to this button
            // too.
            this.Close();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Both buttons start disabled until a page sets its targets.
            SetPreviousControl(null);
            SetNextControl(null);

            //check  if installer source variable is valid
            if (null == Installer.SourceVersion)
            {
                // A missing source version ends setup as failed at once: Finish is shown, Details
                // is offered, and the Generic_Final page is displayed.
                InstallationCompleted(false, true);
                Installer.LogMessage("Fatal error. Invalid installer source");
                SetCurrentControl("Generic_Final");
            }
            else
            {
                this.lVersion.Text = "v" + Installer.SourceVersion.FileVersion.ToString();
                SetCurrentControl("Prerequisites");
            }
        }

        private void DetailsButton_Click(object sender, EventArgs e)
        {
            // Also reached by clicking pictureBoxHidden; shows the installer log modally.
            using (FormLog content = new FormLog())
            {
                content.Content = Installer.DumpLog();
                content.ShowDialog(this);
            }
        }

        #endregion
    }


    /// <summary>
    /// Serializable exception type with the three usual constructors.
    /// </summary>
    [Serializable]
    public class InvalidVersionException : Exception
    {
        public InvalidVersionException()
        {

        }

        public InvalidVersionException(string message) : base(message)
        {

        }

        public InvalidVersionException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
