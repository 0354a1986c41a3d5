/*
 * Checks Prerequisites.CheckAll against the registry in three steps: nothing present, versions too
 * old, and versions new enough. Between steps the test only adds or overwrites values. The last
 * step therefore also shows that a new enough entry counts even while an older one is still
 * present.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

namespace Fusion.ClickOnce.Installer.Tests
{
    public class PrerequisitesTests
    {
        /// <summary>
        /// CreateSubKey creates any missing keys along the path, so values can be set at any depth
        /// on a freshly reset registry.
        /// </summary>
        private static void Set(RegistryKey root, string key, string name, object value)
        {
            using (RegistryKey k = root.CreateSubKey(key))
                k.SetValue(name, value);
        }

        [Fact]
        public void CheckAllReadsTheReleaseThePosVersionAndTheWebView2Version()
        {
            Machine.Reset();
            List<Prereq> missing = Prerequisites.CheckAll();
            Assert.All(missing, p => Assert.False(p.Installed));
            // Index 1 is the Point of Service check in the results.
            Assert.Equal("Not installed", missing[1].Detail);

            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", 461814);
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Pos1", "DisplayName", "Microsoft Point of Service for .NET v1.12");
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Pos1", "DisplayVersion", "1.12.0");
            Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", "pv", "0.0.0.0");
            List<Prereq> old = Prerequisites.CheckAll();
            Assert.All(old, p => Assert.False(p.Installed));
            // The detail gives both the version found and the version needed.
            Assert.Equal("Found 1.12.0 — need 1.14.1", old[1].Detail);

            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", 528040);
            // The new entry sits under WOW6432Node and under a different key name, so CheckAll is
            // expected to look in that view as well.
            Set(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Pos2", "DisplayName", "Microsoft POS for .NET 1.14.1");
            Set(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Pos2", "DisplayVersion", "1.14.1.0");
            Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", "pv", "131.0.2903.70");
            List<Prereq> found = Prerequisites.CheckAll();
            Assert.All(found, p => Assert.True(p.Installed));
            Assert.Equal("Installed 1.14.1.0", found[1].Detail);
            Assert.Equal("Installed 131.0.2903.70", found[2].Detail);
        }
    }
}
