/*
 * Checks how ClickOnceStore finds, resolves and removes ClickOnce installs of an application on
 * the temporary machine that Machine builds. Each test starts with Machine.Reset. It then writes
 * Uninstall entries in the dfshim format, Desktop .appref-ms shortcuts and store folders with
 * manifests, and compares what ClickOnceStore reports or leaves behind. Two tokens let the tests
 * tell apart deployments that share a name. The last test serves a deployment manifest over HTTP
 * from a local listener so the served version can be read.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Fusion.ClickOnce.Installer.Tests
{
    public class ClickOnceStoreTests
    {
        /// <summary>
        /// In these tests, a token ties together the Uninstall entry, shortcut and store folder of
        /// one deployment.
        /// </summary>
        private const string Token = "1a2b3c4d5e6f7a8b";
        private const string OtherToken = "9f8e7d6c5b4a3f2e";

        [Fact]
        public void FindInstallsListsDfshimEntriesAndFillsTheirUrlFromAShortcut()
        {
            Machine.Reset();
            Machine.AddUninstallEntry("a1", "Fusion", "3.1.0.7", Token, "https://shopclick.example/Fusion.application");
            // No URL is written here, so this entry's Url must come from the Fusion Test shortcut.
            Machine.AddUninstallEntry("b2", "Fusion Test", "3.2.0.1", OtherToken, null);
            Machine.AddShortcut("Fusion Test", "https://testclick.example/Fusion.application", OtherToken);
            // This entry's name starts with Fusion, but its UninstallString is not a dfshim
            // command. It is expected to be left out, giving two results rather than three.
            using (RegistryKey other = Registry.CurrentUser.CreateSubKey(Machine.Uninstall + "\\c3"))
            {
                other.SetValue("DisplayName", "Fusion Viewer");
                other.SetValue("UninstallString", "/opt/viewer/uninstall");
            }

            List<InstalledDeployment> found = ClickOnceStore.FindInstalls("Fusion");
            // Sorting by name keeps the asserts independent of the order FindInstalls returns.
            // Ordinal order puts "Fusion" before "Fusion Test".
            found.Sort((x, y) => string.CompareOrdinal(x.Name, y.Name));

            Assert.Equal(2, found.Count);
            Assert.Equal("Fusion", found[0].Name);
            Assert.Equal(Token, found[0].PublicKeyToken);
            Assert.Equal("3.1.0.7", found[0].Version);
            Assert.Equal("https://shopclick.example/Fusion.application", found[0].Url);
            Assert.Equal("Fusion Test", found[1].IdentityName);
            Assert.Equal("https://testclick.example/Fusion.application", found[1].Url);
        }

        [Fact]
        public void FindInstallsFallsBackToTheStoreManifestsMatchedByToken()
        {
            Machine.Reset();
            // With no Uninstall entries, the install is expected to be found from the store folder
            // alone.
            Machine.AddShortcut("Fusion", "https://shopclick.example/Fusion.application", Token);
            Machine.AddShortcut("Fusion Old", "https://oldclick.example/Fusion.application", OtherToken);
            // Only Token has a store folder, so the Fusion Old shortcut, with the other token,
            // must not add a second result. The Fusion shortcut, with the matching token, supplies
            // the Url.
            Machine.AddStoreFolder("Fusion", Token, "3.0.0.9");

            InstalledDeployment found = Assert.Single(ClickOnceStore.FindInstalls("Fusion"));

            Assert.Equal("Fusion", found.Name);
            Assert.Equal("3.0.0.9", found.Version);
            Assert.Equal(Token, found.PublicKeyToken);
            Assert.Equal("https://shopclick.example/Fusion.application", found.Url);
        }

        [Fact]
        public void ResolveDeploymentUrlPrefersTheShortcutToTheRegistry()
        {
            Machine.Reset();
            Machine.AddUninstallEntry("a1", "Fusion", "3.1.0.7", Token, "https://oldclick.example/Fusion.application");
            // With only the registry entry present, its UrlUpdateInfo is the answer.
            Assert.Equal("https://oldclick.example/Fusion.application", ClickOnceStore.ResolveDeploymentUrl("Fusion"));

            // Once a shortcut exists, its URL takes precedence over the registry value.
            Machine.AddShortcut("Fusion", "https://shopclick.example/Fusion.application", Token);
            Assert.Equal("https://shopclick.example/Fusion.application", ClickOnceStore.ResolveDeploymentUrl("Fusion"));
            // An unknown name gives null.
            Assert.Null(ClickOnceStore.ResolveDeploymentUrl("Ledger"));
        }

        [Fact]
        public void RemoveInstallWithATokenRemovesOnlyThatDeployment()
        {
            Machine.Reset();
            Machine.AddUninstallEntry("a1", "Fusion", "3.1.0.7", Token, "https://shopclick.example/Fusion.application");
            Machine.AddUninstallEntry("b2", "Fusion Test", "3.2.0.1", OtherToken, "https://testclick.example/Fusion.application");
            string shortcut = Machine.AddShortcut("Fusion", "https://shopclick.example/Fusion.application", Token);
            string otherShortcut = Machine.AddShortcut("Fusion Test", "https://testclick.example/Fusion.application", OtherToken);
            string folder = Machine.AddStoreFolder("Fusion", Token, "3.1.0.7");
            // Both store folders belong to the name Fusion and differ only by token, so the
            // removal must go by token.
            string otherFolder = Machine.AddStoreFolder("Fusion", OtherToken, "3.2.0.1");

            ClickOnceStore.RemoveInstall("Fusion", Token);

            Assert.False(Directory.Exists(folder));
            Assert.False(File.Exists(shortcut));
            Assert.True(Directory.Exists(otherFolder));
            Assert.True(File.Exists(otherShortcut));
            // The Uninstall entry of the removed deployment is expected to be gone as well,
            // leaving only the entry with the other token.
            InstalledDeployment left = Assert.Single(ClickOnceStore.FindInstalls("Fusion"));
            Assert.Equal(OtherToken, left.PublicKeyToken);
        }

        [Fact]
        public void RemoveInstallWithoutATokenSweepsEverythingOfThatName()
        {
            Machine.Reset();
            Machine.AddUninstallEntry("a1", "Fusion", "3.1.0.7", Token, "https://shopclick.example/Fusion.application");
            Machine.AddUninstallEntry("b2", "Fusion Test", "3.2.0.1", OtherToken, "https://testclick.example/Fusion.application");
            // Ledger shares OtherToken with Fusion Test, so its survival shows that removal
            // without a token goes by name.
            Machine.AddUninstallEntry("c3", "Ledger", "1.0.0.0", OtherToken, "https://ledger.example/Ledger.application");
            string otherShortcut = Machine.AddShortcut("Ledger", "https://ledger.example/Ledger.application", OtherToken);
            Machine.AddShortcut("Fusion Test", "https://testclick.example/Fusion.application", OtherToken);
            string folder = Machine.AddStoreFolder("Fusion", Token, "3.1.0.7");
            string otherFolder = Machine.AddStoreFolder("Ledger", OtherToken, "1.0.0.0");

            ClickOnceStore.RemoveInstall("Fusion", null);

            Assert.Empty(ClickOnceStore.FindInstalls("Fusion"));
            Assert.False(Directory.Exists(folder));
            Assert.True(Directory.Exists(otherFolder));
            // Only the Ledger shortcut may remain on the Desktop. The Fusion Test shortcut, whose
            // path is not kept, is expected to be removed.
            Assert.Single(Directory.GetFiles(Machine.Desktop));
            Assert.True(File.Exists(otherShortcut));
            Assert.Single(ClickOnceStore.FindInstalls("Ledger"));
        }

        [Fact]
        public void GetServedVersionReadsTheServedManifestAndIsNullForADeadUrl()
        {
            // A TcpListener on port 0 gets a free port from the system and releases it at once, so
            // HttpListener can use that known port in its prefix.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            new Thread(() =>
            {
                HttpListenerContext context = server.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(
                    "<?xml version=\"1.0\"?><asmv1:assembly xmlns:asmv1=\"urn:schemas-microsoft-com:asm.v1\">" +
                    "<assemblyIdentity name=\"Fusion.application\" version=\"3.4.0.12\" publicKeyToken=\"" + Token + "\" /></asmv1:assembly>");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }) { IsBackground = true }.Start();

            try
            {
                Assert.Equal("3.4.0.12", ClickOnceStore.GetServedVersion("http://127.0.0.1:" + port + "/Fusion.application"));
            }
            finally
            {
                server.Close();
            }
            // After Close, nothing listens on the port, so the request fails and GetServedVersion
            // is expected to return null instead of throwing.
            Assert.Null(ClickOnceStore.GetServedVersion("http://127.0.0.1:" + port + "/Fusion.application"));
        }
    }
}
