using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evvilix.Installation.Tests
{
    /// <summary>
    /// Starts the wizard as Program does and drives it like a user, pumping its messages.
    /// </summary>
    internal static class Wizard
    {
        public static readonly string SourceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Source");

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "evvilix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Shows the wizard with Program Files in a new folder, installing from the given source.
        /// </summary>
        public static FormMain Start(string sourceFolder)
        {
            Environment.SetEnvironmentVariable("programfiles", NewFolder());
            FormMain form = new FormMain();
            form.Installer.SourceFolder = sourceFolder;
            form.Show();
            return form;
        }

        public static void Close(FormMain form)
        {
            form.Hide();
            form.Dispose();
        }

        public static void WaitFor(Func<bool> condition)
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            while (!condition() && DateTime.Now < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        public static bool IsCurrent(FormMain form, string page)
        {
            return form.GetControl(page).Enabled;
        }

        public static void WaitForPage(FormMain form, string page)
        {
            WaitFor(() => IsCurrent(form, page));
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static void Click(Control parent, string button)
        {
            Find<Button>(parent, button).PerformClick();
        }

        /// <summary>
        /// Runs the action, which opens a modal window, and hands that window to the handler,
        /// which must close it.
        /// </summary>
        public static void OnDialog(System.Action open, System.Action<Form> handler)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms)
                    if (dialog.Modal && dialog.Visible)
                    {
                        timer.Stop();
                        handler(dialog);
                        return;
                    }
            };
            timer.Start();
            open();
            timer.Dispose();
        }
    }
}
