using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Evvilix.Installation.Tests
{
    /// <summary>
    /// Install, account check, repair, upgrade and removal through the wizard's pages, against
    /// the Windows host stand-in.
    /// </summary>
    public class InstallTests
    {
        /// <summary>
        /// Clicks Next and waits for the named page, so each step of a test states the page the
        /// wizard must reach before the test goes on.
        /// </summary>
        private static void Next(FormMain form, string page)
        {
            Wizard.Click(form, "NextButton");
            Wizard.WaitForPage(form, page);
        }

        /// <summary>
        /// Uses the machine name as domain to match the MACHINE\svc line Host writes; only svc with
        /// Host.Password fits that line.
        /// </summary>
        private static void FillAccount(FormMain form, string account, string password)
        {
            Control page = form.GetControl("Install_Account");
            Wizard.Find<ComboBox>(page, "Domain").Text = Environment.MachineName;
            Wizard.Find<TextBox>(page, "Account").Text = account;
            Wizard.Find<TextBox>(page, "Password").Text = password;
        }

        /// <summary>
        /// Next is vetoed with a message box, and the wizard stays on the account page.
        /// </summary>
        private static void AssertRefused(FormMain form)
        {
            // Records whether a message box appeared, and the handler closes it so the wizard can
            // go on after the veto and the page can be checked.
            bool shown = false;
            Wizard.OnDialog(() => Wizard.Click(form, "NextButton"), box =>
            {
                shown = true;
                box.Close();
            });
            Assert.True(shown);
            Assert.True(Wizard.IsCurrent(form, "Install_Account"));
        }

        [Fact]
        public void AccountPageRefusesAnUnknownAccountAndAWrongPassword()
        {
            // The Host itself is not kept: its constructor is only needed to set the state folder
            // and write the account before the wizard starts.
            new Host();
            FormMain form = Wizard.Start(Wizard.SourceFolder);
            try
            {
                Wizard.WaitForPage(form, "Install_Welcome");
                Next(form, "Smtp_Config");
                Next(form, "Install_Account");

                // An account that is not in the accounts file is refused, and the installer's log
                // reports it as an invalid user.
                FillAccount(form, "nobody", Host.Password);
                AssertRefused(form);
                Assert.Contains("Invalid user.", form.Installer.DumpLog());

                // The right account with a wrong password is refused too; no log text is checked
                // for this case.
                FillAccount(form, "svc", "wrong");
                AssertRefused(form);

                FillAccount(form, "svc", Host.Password);
                Next(form, "Install_Summary");
                // The accepted account is kept on the installer's UserAcount property for the
                // install that follows.
                Assert.Equal("svc", form.Installer.UserAcount);

                // Going back checks nothing.
                FillAccount(form, "nobody", "");
                // Back leaves the summary page without any check, even though the account page now
                // holds an unknown account and an empty password; a second Back then reaches
                // Smtp_Config.
                Wizard.Click(form, "BackButton");
                Assert.True(Wizard.IsCurrent(form, "Install_Account"));
                Wizard.Click(form, "BackButton");
                Assert.True(Wizard.IsCurrent(form, "Smtp_Config"));
            }
            finally
            {
                Wizard.Close(form);
            }
        }

        [Fact]
        public void FreshInstallCopiesTheSourceAndRunsTheServiceUnderTheAccount()
        {
            Host host = new Host();
            FormMain form = Wizard.Start(Wizard.SourceFolder);
            try
            {
                Wizard.WaitForPage(form, "Install_Welcome");
                // Points the install at this test's own destination, so its files can be checked
                // and no other test's folder is touched.
                Wizard.Find<TextBox>(form, "DestFolder").Text = host.Destination;
                Next(form, "Smtp_Config");
                // Set on the installer object rather than through the page; 2526 must reappear as
                // MailServerPort in the written FusionServer.config.
                form.Installer.SmtpPort = 2526;
                Next(form, "Install_Account");
                FillAccount(form, "svc", Host.Password);
                Next(form, "Install_Summary");
                // On the summary page of a fresh install the Next button reads Install, and the
                // click that follows leads to Generic_Final.
                Assert.Equal("Install", Wizard.Find<Button>(form, "NextButton").Text);
                Next(form, "Generic_Final");

                Assert.Equal(InstallState.FinishedOk, form.InstallState);
                Assert.True(File.Exists(host.Installed("Evvilix.Fusion.Service.exe")));
                Assert.True(File.Exists(host.Installed("Config/FusionUsers.config")));
                Assert.Equal(
                    "Status=4\nStartType=2\nErrorControl=1\nPath=\"" + host.Installed("Evvilix.Fusion.Service.exe") + "\"\nServiceAccountName=" + Environment.MachineName + "\\svc\n",
                    host.ServiceRecord);
                Assert.Contains("<MailServerPort>2526</MailServerPort>", File.ReadAllText(host.Installed("Config/FusionServer.config")));
                // The install data lists removal actions with full installed paths, among them a
                // DeleteFile for FusionUsers.config and a DeleteFolder for Config.
                string data = File.ReadAllText(host.Installed("Evvilix.Fusion.Install.Data"));
                Assert.Contains("ActionType=\"DeleteFile\" Path=\"" + host.Installed("Config/FusionUsers.config") + "\"", data);
                Assert.Contains("ActionType=\"DeleteFolder\" Path=\"" + host.Installed("Config") + "\"", data);
            }
            finally
            {
                Wizard.Close(form);
            }
        }

        [Fact]
        public void InstallThatCannotCopyRegistersNoServiceAndRemovalDeletesWhatItCopied()
        {
            Host host = new Host();
            // The destination is created ahead of the install so that the blocking file can be
            // placed inside it.
            Directory.CreateDirectory(host.Destination);
            // A file where the install creates a folder makes the copy fail.
            File.WriteAllText(host.Installed("Config"), "in the way");

            using (FusionInstaller installer = host.NewInstaller())
            {
                // The failed copy surfaces as ApplicationException and registers no service, yet
                // the install data file has already been written.
                Assert.Throws<ApplicationException>(() => installer.Install());
                Assert.Null(host.ServiceRecord);
                Assert.True(File.Exists(host.Installed("Evvilix.Fusion.Install.Data")));

                // Uninstall after the failure still removes the copied exe and the data file
                // itself, as the checks after the using block show.
                installer.Uninstall();
            }

            Assert.False(File.Exists(host.Installed("Evvilix.Fusion.Service.exe")));
            Assert.False(File.Exists(host.Installed("Evvilix.Fusion.Install.Data")));
        }

        [Fact]
        public void StartOverAnInstallWithABrokenServerConfigShowsTheError()
        {
            Host host = new Host();
            // Starts from an installed server, then makes its FusionServer.config unreadable as
            // XML.
            host.Install();
            File.WriteAllText(host.Installed("Config/FusionServer.config"), "not xml");

            FormMain form = Wizard.Start(Wizard.SourceFolder);
            try
            {
                // The test takes the cancel button reading Finish as the sign that the wizard has
                // stopped at the error.
                Wizard.WaitFor(() => Wizard.Find<Button>(form, "ButtonCancel").Text == "Finish");
                Control page = form.GetControl("Prerequisites");
                Assert.True(page.Enabled);
                Assert.Equal(InstallState.FinishedError, form.InstallState);
                // The message only has to contain the word XML; it is shown on the still-enabled
                // Prerequisites page, and the browser link stays hidden.
                Assert.Contains("XML", Wizard.Find<Label>(page, "labelInfo").Text);
                Assert.False(Wizard.Find<LinkLabel>(page, "linkBrowser").Visible);
            }
            finally
            {
                Wizard.Close(form);
            }
        }

        [Fact]
        public void RepairOfTheSameVersionKeepsTheUserConfigAndRestartsTheService()
        {
            Host host = new Host();
            host.Install();
            // Marks the user config with kept and deletes the installed exe.config, so the repair
            // must restore the exe.config and leave the user config alone.
            File.WriteAllText(host.Installed("Config/FusionUsers.config"), "<FusionUsers><User>kept</User></FusionUsers>");
            File.Delete(host.Installed("Evvilix.Fusion.Service.exe.config"));

            FormMain form = Wizard.Start(Wizard.SourceFolder);
            try
            {
                // With the same version already installed, the wizard opens on Repair_Welcome and
                // takes DestFolder from that install; the test never sets it.
                Wizard.WaitForPage(form, "Repair_Welcome");
                Assert.Equal(host.Destination, form.Installer.DestFolder);
                Next(form, "Repair_Summary");
                Next(form, "Generic_Final");

                Assert.Equal(InstallState.FinishedOk, form.InstallState);
                Assert.True(File.Exists(host.Installed("Evvilix.Fusion.Service.exe.config")));
                Assert.Contains("kept", File.ReadAllText(host.Installed("Config/FusionUsers.config")));
                Assert.Contains("Status=4", host.ServiceRecord);
            }
            finally
            {
                Wizard.Close(form);
            }
        }

        [Fact]
        public void RemoveStopsAndRemovesTheRunningServiceAndDeletesTheFiles()
        {
            Host host = new Host();
            host.Install();
            // The Log folder is created after the install, so its deletion shows that removal goes
            // beyond the files the install copied.
            Directory.CreateDirectory(host.Installed("Log"));
            File.WriteAllText(host.Installed("Log/server.log"), "log");

            FormMain form = Wizard.Start(Wizard.SourceFolder);
            try
            {
                Wizard.WaitForPage(form, "Repair_Welcome");
                // Choosing remove leads to Uninstall_Options, whose Next button reads Remove.
                Wizard.Find<RadioButton>(form, "radioRemove").Checked = true;
                Next(form, "Uninstall_Options");
                Assert.Equal("Remove", Wizard.Find<Button>(form, "NextButton").Text);
                Next(form, "Uninstall_Final");

                Assert.Equal(InstallState.FinishedOk, form.InstallState);
                Assert.Equal("Removal completed successfully", Wizard.Find<Label>(form.GetControl("Uninstall_Final"), "label1").Text);
                Assert.Null(host.ServiceRecord);
                Assert.False(File.Exists(host.Installed("Evvilix.Fusion.Service.exe")));
                Assert.False(File.Exists(host.Installed("Evvilix.Fusion.Install.Data")));
                Assert.False(Directory.Exists(host.Installed("Config")));
                Assert.False(Directory.Exists(host.Installed("Log")));
            }
            finally
            {
                Wizard.Close(form);
            }
        }

        [Fact]
        public void UpgradeToAnotherVersionKeepsTheUserAndServerConfig()
        {
            Host host = new Host();
            host.Install();
            File.WriteAllText(host.Installed("Config/FusionUsers.config"), "<FusionUsers><User>kept</User></FusionUsers>");
            // The copy swaps the test assembly in as Evvilix.Fusion.Service.exe, so its file
            // version differs from the installed one and the wizard opens on Upgrade_Welcome.
            string source = Host.NewerSource();

            FormMain form = Wizard.Start(source);
            try
            {
                Wizard.WaitForPage(form, "Upgrade_Welcome");
                Next(form, "Upgrade_Summary");
                Assert.Equal("Upgrade", Wizard.Find<Button>(form, "NextButton").Text);
                Next(form, "Generic_Final");

                Assert.Equal(InstallState.FinishedOk, form.InstallState);
                Assert.Equal("1.0.0.0", FileVersionInfo.GetVersionInfo(host.Installed("Evvilix.Fusion.Service.exe")).FileVersion);
                Assert.Contains("kept", File.ReadAllText(host.Installed("Config/FusionUsers.config")));
                Assert.Contains("<MailServer>localhost</MailServer>", File.ReadAllText(host.Installed("Config/FusionServer.config")));
                Assert.Contains("Status=4", host.ServiceRecord);
            }
            finally
            {
                Wizard.Close(form);
            }
        }

        [Fact]
        public void UpgradeThatCannotCopyRollsTheInstalledFilesBack()
        {
            Host host = new Host();
            host.Install();
            File.WriteAllText(host.Installed("Config/FusionUsers.config"), "<FusionUsers><User>kept</User></FusionUsers>");
            string source = Host.NewerSource();
            // The newer source gains an Extra folder while the installed tree holds a file named
            // Extra, so the upgrade's copy fails partway.
            Directory.CreateDirectory(Path.Combine(source, "Extra"));
            // A file where the upgrade creates a folder makes the copy fail.
            File.WriteAllText(host.Installed("Extra"), "in the way");

            using (FusionInstaller installer = new FusionInstaller())
            {
                installer.SourceFolder = source;
                // DestFolder is never set here; Prerequisites runs first and must return true, and
                // the checks below still find the files in host.Destination.
                Assert.True(installer.Prerequisites());
                ApplicationException error = Assert.Throws<ApplicationException>(() => installer.Upgrade());
                // The exact message is matched, so any change to its text fails this test.
                Assert.Equal("Upgrade failed. Rollback preformed.", error.Message);
            }

            // 12.0.238 is the installed exe's version before the upgrade, so the rollback restored
            // the old exe; the user config and the install data survive as well.
            Assert.Equal("12.0.238", FileVersionInfo.GetVersionInfo(host.Installed("Evvilix.Fusion.Service.exe")).FileVersion);
            Assert.Contains("kept", File.ReadAllText(host.Installed("Config/FusionUsers.config")));
            Assert.True(File.Exists(host.Installed("Evvilix.Fusion.Install.Data")));
        }
    }
}
