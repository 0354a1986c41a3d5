using System;
using System.IO;
using Xunit;

namespace Evvilix.Installation.Tests
{
    /// <summary>
    /// A fresh state folder for the Windows host stand-in, with one account, and what it records.
    /// </summary>
    internal sealed class Host
    {
        public const string Password = "secret";
        public readonly string Folder = Wizard.NewFolder();
        public readonly string Destination = Path.Combine(Wizard.NewFolder(), "Application Server");

        public Host()
        {
            Environment.SetEnvironmentVariable("WINDOWS_HOST_STATE", Folder);
            File.WriteAllText(Path.Combine(Folder, "accounts"), Environment.MachineName + "\\svc " + Password + "\n");
        }

        public string ServiceRecord
        {
            get
            {
                string file = Path.Combine(Folder, "Evvilix Fusion Service.service");
                return File.Exists(file) ? File.ReadAllText(file) : null;
            }
        }

        public string Installed(string relativePath)
        {
            return Path.Combine(Destination, relativePath);
        }

        /// <summary>
        /// An installer set as the wizard's pages leave it for Install_Progress.
        /// </summary>
        public FusionInstaller NewInstaller()
        {
            FusionInstaller installer = new FusionInstaller();
            installer.SourceFolder = Wizard.SourceFolder;
            installer.DestFolder = Destination;
            installer.UserDomain = Environment.MachineName;
            installer.UserAcount = "svc";
            installer.UserPassword = Password;
            return installer;
        }

        /// <summary>
        /// Installs from the source with the installer alone, as the wizard's Install_Progress
        /// does, so that a test can start from an installed server.
        /// </summary>
        public void Install()
        {
            using (FusionInstaller installer = NewInstaller())
                installer.Install();
            Assert.Contains("Status=4", ServiceRecord);
        }

        /// <summary>
        /// A copy of the source whose service carries another file version.
        /// </summary>
        public static string NewerSource()
        {
            string source = Wizard.NewFolder();
            Directory.CreateDirectory(Path.Combine(source, "Config"));
            foreach (string file in Directory.GetFiles(Wizard.SourceFolder, "*", SearchOption.AllDirectories))
                File.Copy(file, source + file.Substring(Wizard.SourceFolder.Length));
            File.Copy(typeof(Host).Assembly.Location, Path.Combine(source, "Evvilix.Fusion.Service.exe"), true);
            return source;
        }
    }
}
