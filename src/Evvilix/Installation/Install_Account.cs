/*
 * Collects the Windows domain, account and password the service runs under, and fills them in from
 * Main.Installer when the page is shown. When the user moves on to Install_Summary, the values are
 * written back to the installer and checked: first that the account exists, then that it can log
 * on. The move is refused if either check fails.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// The Windows account the service runs under; checked before the summary is shown.
	/// </summary>
	public class Install_Account : Evvilix.Installation.BaseControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lDomain;
		private System.Windows.Forms.Label lAccount;
		private System.Windows.Forms.Label lPassword;
		private System.Windows.Forms.ComboBox Domain;
		private System.Windows.Forms.TextBox Account;
		private System.Windows.Forms.TextBox Password;

		public Install_Account()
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
			lDomain = new System.Windows.Forms.Label();
			lAccount = new System.Windows.Forms.Label();
			lPassword = new System.Windows.Forms.Label();
			Domain = new System.Windows.Forms.ComboBox();
			Account = new System.Windows.Forms.TextBox();
			Password = new System.Windows.Forms.TextBox();
			SuspendLayout();
			// 
			// label1
			// 
			label1.FlatStyle = FlatStyle.System;
			label1.Location = new System.Drawing.Point(24, 16);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(432, 32);
			label1.TabIndex = 0;
			label1.Text = "The service runs under this account. It needs the right to log on as a batch job.";
			// 
			// lDomain
			// 
			lDomain.FlatStyle = FlatStyle.System;
			lDomain.Location = new System.Drawing.Point(24, 67);
			lDomain.Name = "lDomain";
			lDomain.Size = new System.Drawing.Size(112, 16);
			lDomain.TabIndex = 1;
			lDomain.Text = "Domain";
			// 
			// Domain
			// 
			Domain.Location = new System.Drawing.Point(144, 64);
			Domain.Name = "Domain";
			Domain.Size = new System.Drawing.Size(200, 21);
			Domain.TabIndex = 2;
			// 
			// lAccount
			// 
			lAccount.FlatStyle = FlatStyle.System;
			lAccount.Location = new System.Drawing.Point(24, 99);
			lAccount.Name = "lAccount";
			lAccount.Size = new System.Drawing.Size(112, 16);
			lAccount.TabIndex = 3;
			lAccount.Text = "Account";
			// 
			// Account
			// 
			Account.Location = new System.Drawing.Point(144, 96);
			Account.Name = "Account";
			Account.Size = new System.Drawing.Size(200, 20);
			Account.TabIndex = 4;
			// 
			// lPassword
			// 
			lPassword.FlatStyle = FlatStyle.System;
			lPassword.Location = new System.Drawing.Point(24, 131);
			lPassword.Name = "lPassword";
			lPassword.Size = new System.Drawing.Size(112, 16);
			lPassword.TabIndex = 5;
			lPassword.Text = "Password";
			// 
			// Password
			// 
			Password.Location = new System.Drawing.Point(144, 128);
			Password.Name = "Password";
			Password.PasswordChar = '*';
			Password.Size = new System.Drawing.Size(200, 20);
			Password.TabIndex = 6;
			// 
			// Install_Account
			// 
			Controls.Add(Password);
			Controls.Add(lPassword);
			Controls.Add(Account);
			Controls.Add(lAccount);
			Controls.Add(Domain);
			Controls.Add(lDomain);
			Controls.Add(label1);
			Header = "Service account";
			Location = new System.Drawing.Point(0, 0);
			Name = "Install_Account";
			Summary = "The account the application server runs under";
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion

		/// <summary>
		/// Going on to the summary stores the account and is vetoed when the account does not
		/// exist or cannot log on; going back checks nothing.
		/// </summary>
		public override bool Navigate(object sender, ControlState state)
		{
			if (ControlState.Active == state)
			{
				Main.SetPreviousControl("Smtp_Config");
				Main.SetNextControl("Install_Summary");

				Domain.Items.Clear();
				foreach (string domain in Main.Installer.AvailableDomains)
					Domain.Items.Add(domain);
				// With no stored domain, the local machine name is offered, so a local account is
				// the default.
				Domain.Text = Main.Installer.UserDomain ?? Environment.MachineName;
				Account.Text = Main.Installer.UserAcount;
			}
			else if (ControlState.Inactive == state && sender != null && sender.ToString() == "Install_Summary")
			{
				// Only a move whose sender is Install_Summary stores and checks the account; going
				// back keeps nothing. Domain and account are trimmed, the password is not.
				Main.Installer.UserDomain = Domain.Text.Trim();
				Main.Installer.UserAcount = Account.Text.Trim();
				Main.Installer.UserPassword = Password.Text;

				if (!Main.Installer.UserValid())
				{
					MessageBox.Show(this, "The account " + Domain.Text + "\\" + Account.Text + " does not exist.", Header, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					// Returning false keeps the wizard on this page.
					return false;
				}
				if (!Main.Installer.LogonUser())
				{
					MessageBox.Show(this, "The account cannot log on: the password is wrong or the account lacks the right to log on as a batch job.", Header, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}
	}
}
