/*
 * Checks the installer library helpers that the installer relies on: joining paths, saving and
 * loading the installer's settings file, and converting text to a number with a fallback. Each
 * test that touches disk works in its own fresh folder from Wizard.NewFolder, so no state carries
 * over between tests.
 */
using System.IO;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;
using Xunit;

namespace Evvilix.Installation.Tests
{
    /// <summary>
    /// The rules of the maker's library that the installer rests on.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void JoinPathFoldsBackslashesAndSeparatorsIntoPathsOfThePlatform()
        {
            string folder = Wizard.NewFolder();
            string config = Path.Combine(folder, "Config", "FusionUsers.config");

            // A leading backslash on the relative part is expected to be dropped, and each
            // backslash turned into the platform separator, giving the same path that Path.Combine
            // builds.
            Assert.Equal(config, FileUtil.JoinPath(folder, @"\Config\FusionUsers.config"));
            // A separator that already ends the folder must not be doubled.
            Assert.Equal(config, FileUtil.JoinPath(folder + Path.DirectorySeparatorChar, @"Config\FusionUsers.config"));
            // With a null folder, the relative part comes back on its own, still with platform
            // separators.
            Assert.Equal(Path.Combine("Example Vendor", "Evvilix"), FileUtil.JoinPath(null, @"Example Vendor\Evvilix"));
            // The source root maps to the install folder itself, as a DirectoryInfo names it.
            Assert.Equal(new DirectoryInfo(folder).FullName, FileUtil.JoinPath(folder, ""));
        }

        [Fact]
        public void ConfigFileRoundTripsTheInstallerWithItsUninstallActions()
        {
            // The Data subfolder does not exist yet, so saving is expected to create it.
            string path = Path.Combine(Wizard.NewFolder(), "Data", "Evvilix.Fusion.Install.Data");
            ConfigFile<FusionInstaller> file = new ConfigFile<FusionInstaller>(path);
            // Loading before anything is saved gives null, not an empty installer.
            Assert.Null(file.LoadConfiguration());

            FusionInstaller installer = new FusionInstaller();
            installer.DestFolder = "/opt/evvilix";
            installer.UserPassword = "secret";
            installer.UninstallActions.Add(new Action(ActionType.DeleteFile, "/opt/evvilix/a.exe"));
            installer.UninstallActions.Add(new Action(ActionType.DeleteFolder, "/opt/evvilix/Log", true));
            file.SaveConfiguration(installer);

            FusionInstaller loaded = file.LoadConfiguration();
            Assert.Equal("/opt/evvilix", loaded.DestFolder);
            // The password set before saving is expected to load back as null, so it is not kept
            // in the file.
            Assert.Null(loaded.UserPassword);
            Assert.Equal(2, loaded.UninstallActions.Count);
            Action folder = loaded.UninstallActions.FindByAction(ActionType.DeleteFolder)[0];
            Assert.Equal("/opt/evvilix/Log", folder.Path);
            Assert.True(folder.Forced);
            // Lookup by path is expected to ignore case: the path is stored as "/opt/..." and
            // found as "/OPT/...".
            Assert.NotNull(loaded.UninstallActions.FindByPath(ActionType.DeleteFile, "/OPT/evvilix/a.exe"));
        }

        [Fact]
        public void ConvertParsesTheValueElseGivesTheDefault()
        {
            // Surrounding spaces are trimmed, giving 2525. Text that is not a number, and the
            // empty string, both give the default 25.
            Assert.Equal(2525, " 2525 ".Convert<int>(25));
            Assert.Equal(25, "port".Convert<int>(25));
            Assert.Equal(25, "".Convert<int>(25));
        }
    }
}
