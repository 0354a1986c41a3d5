/*
 * Checks InstallList, which combines installed deployments, URLs remembered in a list file and a
 * seed URL, and names each entry from its URL. The tests expect URL matching to ignore case. An
 * entry that is both installed and remembered should appear once, flagged both ways. When the list
 * file cannot be read, remembering and forgetting should leave it unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Fusion.ClickOnce.Installer.Tests
{
    public class InstallListTests
    {
        [Fact]
        public void LoadPutsInstallsFirstMergesRememberedUrlsAndAddsTheSeedOnce()
        {
            Machine.Reset();
            Machine.AddUninstallEntry("a1", "Fusion", "3.1.0.7", "1a2b3c4d5e6f7a8b", "https://shopclick.example/Fusion.application");
            // This is the installed entry's URL in different case. With no name given, the merged
            // entry takes the name derived from its host, "shop".
            InstallList.Remember(null, "HTTPS://SHOPCLICK.EXAMPLE/Fusion.application");
            InstallList.Remember("Archive", "https://archive.example/Fusion.application");
            // This differs only in case from the Archive URL, so it is expected to change nothing,
            // and the entry keeps the name Archive.
            InstallList.Remember("Again", "https://archive.example/FUSION.application");

            List<FusionInstall> list = InstallList.Load("Fusion", "https://archive.example/Fusion.application");

            // The seed equals the Archive URL, so it is not added a second time.
            Assert.Equal(2, list.Count);
            Assert.True(list[0].Installed);
            Assert.True(list[0].Remembered);
            Assert.Equal("shop", list[0].Name);
            Assert.Equal("Archive", list[1].Name);
            Assert.False(list[1].Installed);

            list = InstallList.Load("Fusion", "https://alphaclick.example/Fusion.application");
            // The expected order is installs first, then the new seed named from its host, then
            // remembered URLs. The installed entry's title is the application name, not "shop".
            Assert.Equal(new[] { "Fusion", "alpha", "Archive" }, list.ConvertAll(i => i.Title).ToArray());

            InstallList.Forget("https://ARCHIVE.example/Fusion.application");
            // Forgetting also ignores case. The remembered shop URL stays merged into the
            // installed entry, so one entry is left.
            Assert.Single(InstallList.Load("Fusion", null));
        }

        [Fact]
        public void RememberAndForgetKeepTheListWhileItCannotBeRead()
        {
            Machine.Reset();
            InstallList.Remember("Archive", "https://archive.example/Fusion.application");
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fusion", "installs.txt");

            // Another program holds the list and lets others write it but not read it.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Write))
            {
                // Neither call may throw while the file cannot be read, and neither may change it:
                // Shop is not added and Archive is kept.
                InstallList.Remember("Shop", "https://shopclick.example/Fusion.application");
                InstallList.Forget("https://other.example/Fusion.application");
            }

            Assert.Equal("Archive", Assert.Single(InstallList.Load("Fusion", null)).Name);
        }

        [Fact]
        public void DeriveNameStripsTheClickBrandAndKeepsLocalPorts()
        {
            // Names are expected exactly as written here, including the two spaces in the qa case.
            // A host that is only click.example keeps its full name.
            Assert.Equal("test", InstallList.DeriveName("https://testclick.example/Fusion.application"));
            Assert.Equal("click.example", InstallList.DeriveName("https://click.example/Fusion.application"));
            Assert.Equal("shop.example", InstallList.DeriveName("https://shop.example/Fusion.application"));
            Assert.Equal("localhost:1340", InstallList.DeriveName("http://localhost:1340/Fusion.application"));
            Assert.Equal("qa  (dev)", InstallList.DeriveName("https://qaclick.devhost.example/Fusion.application"));
            // Text that is not a URL falls back to the application name.
            Assert.Equal("Fusion", InstallList.DeriveName("not a url"));
        }
    }
}
