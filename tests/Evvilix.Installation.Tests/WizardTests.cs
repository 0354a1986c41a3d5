/*
 * Drives the setup wizard window like a user through the Wizard helpers and checks what each page
 * shows. A page counts as current when its control is enabled, as Wizard.IsCurrent tests. One test
 * checks the welcome page. One runs the SMTP check against a local SmtpSink and moves on to the
 * account page. One starts from an empty source folder to reach the failure page and open its log
 * window.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Evvilix.Installation.Tests
{
    public class WizardTests
    {
        [Fact]
        public void StartShowsTheSourceVersionAndLandsOnInstallWelcome()
        {
            new Host();
            FormMain form = Wizard.Start(Wizard.SourceFolder);
            try
            {
                Wizard.WaitForPage(form, "Install_Welcome");
                // The version label is expected to show the version of the installer source under
                // Wizard.SourceFolder.
                Assert.Equal("v12.0.238", Wizard.Find<Label>(form, "lVersion").Text);
                Assert.Equal(form.Installer.DestFolder, Wizard.Find<TextBox>(form, "DestFolder").Text);
                Assert.True(Wizard.Find<Button>(form, "NextButton").Enabled);
                // The first page has no page before it, so Back starts disabled.
                Assert.False(Wizard.Find<Button>(form, "BackButton").Enabled);
            }
            finally
            {
                Wizard.Close(form);
            }
        }

        [Fact]
        public void SmtpTestSendsMailThenFailsWithoutSenderAndNextGoesToTheAccount()
        {
            new Host();
            SmtpSink smtp = new SmtpSink();
            FormMain form = Wizard.Start(Wizard.SourceFolder);
            try
            {
                Wizard.WaitForPage(form, "Install_Welcome");
                Wizard.Click(form, "NextButton");
                Assert.True(Wizard.IsCurrent(form, "Smtp_Config"));

                Control page = form.GetControl("Smtp_Config");
                // Points the installer at the sink so the test mail stays on this machine.
                form.Installer.SmtpPort = smtp.Port;
                // As loaded from the config of a server that was set up for SSL.
                form.Installer.SmtpEnableSsl = true;
                Wizard.Find<TextBox>(page, "SenderAddress").Text = "setup@example.com";
                Wizard.Find<TextBox>(page, "DestinationAddress").Text = "admin@example.com";
                Label summary = Wizard.Find<Label>(page, "labelSummary");

                Button next = Wizard.Find<Button>(form, "NextButton");
                Wizard.Click(page, "buttonTest");
                // Next is already disabled when Click returns, so the mail check is still running.
                // WaitFor then pumps messages until Next is enabled again.
                Assert.False(next.Enabled);
                Wizard.WaitFor(() => next.Enabled);
                Assert.Equal("Success", summary.Text);
                Assert.Single(smtp.Messages);
                Assert.Contains("Hello world!", smtp.Messages[0]);
                // The sink offers no STARTTLS, so the test without SSL is the one that passed.
                Assert.Equal(false, form.Installer.SmtpEnableSsl);

                // With the sender cleared, the check must fail before any mail is sent, which the
                // unchanged count of one message confirms.
                Wizard.Find<TextBox>(page, "SenderAddress").Text = "";
                Wizard.Click(page, "buttonTest");
                Wizard.WaitFor(() => summary.Text.StartsWith("Failure."));
                Assert.Single(smtp.Messages);

                Wizard.Click(form, "NextButton");
                Assert.True(Wizard.IsCurrent(form, "Install_Account"));
                // The account page is expected to fill the domain box with the machine's own name.
                Assert.Equal(System.Environment.MachineName, Wizard.Find<ComboBox>(form, "Domain").Text);
            }
            finally
            {
                Wizard.Close(form);
            }
        }

        [Fact]
        public void WithoutSourceShowsTheFailurePageAndViewDetailsShowsTheLog()
        {
            // A new empty folder is used as the source, with no installer files in it.
            FormMain form = Wizard.Start(Wizard.NewFolder());
            try
            {
                // There is no WaitForPage here: the failure page is expected to be current as soon
                // as Start returns.
                Assert.True(Wizard.IsCurrent(form, "Generic_Final"));
                Assert.Equal(InstallState.FinishedError, form.InstallState);
                Assert.Equal("Setup failed", Wizard.Find<Label>(form.GetControl("Generic_Final"), "label1").Text);
                // On the failure page, the Cancel button is relabelled Finish.
                Assert.Equal("Finish", Wizard.Find<Button>(form, "ButtonCancel").Text);

                string shown = null;
                // The Details button opens a modal log window, so Click does not return until that
                // window closes. OnDialog's timer finds the window, reads its text and closes it.
                Wizard.OnDialog(() => Wizard.Click(form, "DetailsButton"), log =>
                {
                    shown = ((FormLog)log).Content;
                    log.Close();
                });
                Assert.Contains("Fatal error. Invalid installer source", shown);
            }
            finally
            {
                Wizard.Close(form);
            }
        }
    }
}
