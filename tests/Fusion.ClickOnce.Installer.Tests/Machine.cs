/*
 * Builds a throwaway machine for the ClickOnce tests: the current user's registry, the Desktop,
 * the ClickOnce store and the Fusion data folder. Reset wipes all of these and runs first in each
 * test. The Add methods then write an Uninstall entry, a Desktop .appref-ms shortcut or a store
 * folder with a manifest. Each carries a name and token so that the code under test can link them.
 * Parallel test runs are turned off for the assembly because all tests share these folders and
 * registry keys.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fusion.ClickOnce.Installer.Tests
{
    /// <summary>
    /// The temporary home of the tests: its registry, Desktop and ClickOnce store, emptied anew.
    /// </summary>
    internal static class Machine
    {
        public const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        public static string Desktop
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Desktop); }
        }

        public static string Store
        {
            // Resolves to LocalApplicationData\Apps\2.0 under the test profile.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps", "2.0"); }
        }

        public static void Reset()
        {
            // Both the user profile and the registry path must lie under the test folder, or the
            // assert stops Reset before anything is deleted.
            Assert.StartsWith("/tmp/fusion-setup-tests/", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Assert.StartsWith("/tmp/fusion-setup-tests/", Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"));
            // Passing false means a missing tree is not an error, so Reset also works on a fresh
            // machine.
            Registry.CurrentUser.DeleteSubKeyTree("Software", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            // Deletes the Desktop, the store, its parent Apps folder, and the Fusion folder that
            // sits beside Apps under LocalApplicationData and holds the remembered install list.
            foreach (string folder in new[] { Desktop, Store, Path.GetDirectoryName(Store), Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Store)), "Fusion") })
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            // AddShortcut writes straight into the Desktop, so the folder must exist.
            Directory.CreateDirectory(Desktop);
        }

        /// <summary>
        /// An Uninstall entry as dfshim writes it for a ClickOnce install.
        /// </summary>
        public static void AddUninstallEntry(string key, string displayName, string version, string token, string url)
        {
            using (RegistryKey entry = Registry.CurrentUser.CreateSubKey(Uninstall + "\\" + key))
            {
                entry.SetValue("DisplayName", displayName);
                entry.SetValue("DisplayVersion", version);
                entry.SetValue("UninstallString", "rundll32.exe dfshim.dll,ShArpMaintain " + displayName + ".application, Culture=neutral, PublicKeyToken=" + token + ", processorArchitecture=msil");
                // A null url leaves out UrlUpdateInfo, so a test can force the URL to come from a
                // shortcut.
                if (url != null)
                    entry.SetValue("UrlUpdateInfo", url);
            }
        }

        public static string AddShortcut(string name, string url, string token)
        {
            string path = Path.Combine(Desktop, name + ".appref-ms");
            // The file holds the deployment URL, then '#' and the identity with its name and
            // token.
            File.WriteAllText(path, url + "#" + name + ".application, Culture=neutral, PublicKeyToken=" + token + ", processorArchitecture=msil");
            return path;
        }

        /// <summary>
        /// A ClickOnce store folder of the deployment, holding its manifest of the given version.
        /// </summary>
        public static string AddStoreFolder(string name, string token, string version)
        {
            string folder = Path.Combine(Store, "X1Y2Z3", "ABCD", name.ToLowerInvariant() + "..tion_" + token + "_" + version.Replace('.', '0') + "_a1b2");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name + ".exe.manifest"),
                "<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\"><assemblyIdentity name=\"" + name + ".exe\" version=\"" + version + "\" publicKeyToken=\"" + token + "\" /></assembly>");
            return folder;
        }
    }
}
