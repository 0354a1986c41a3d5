/*
 * Checks three runtime prerequisites by reading the registry and offers ways to obtain the missing
 * ones. CheckAll runs the checks in a fixed order and returns one Prereq record for each, holding
 * the result, a status text, a download page and whether automatic install is offered. The checks
 * share two helpers: one scans the machine's Uninstall keys for matching display names, and the
 * other returns the first non-empty value found among candidate keys. WebView2 alone can be
 * installed in place by downloading and running its bootstrapper; for the others the caller can
 * open the download page.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Fusion.ClickOnce.Installer
{
    //  Prereq checks for the application stack:  .NET 4.8, MS POS for .NET (>= 1.14.1) and
    //  Microsoft Edge WebView2 Runtime. CheckAll() is cheap (registry reads only); InstallWebView2() runs
    //  the Evergreen web-bootstrapper silently (requires internet).
    internal sealed class Prereq
    {
        public string Name;
        /// <summary>
        /// Result of the check; Detail carries the text behind it, such as a found version that is
        /// below the minimum.
        /// </summary>
        public bool   Installed;
        public string Detail;        // human-readable status / version
        public string DownloadUrl;
        public bool   CanAutoInstall; // true only for WebView2
    }

    internal static class Prerequisites
    {
        private const string DotNetUrl  = "https://dotnet.microsoft.com/download/dotnet-framework/thank-you/net48-web-installer";
        private const string MposUrl    = "https://www.microsoft.com/en-us/download/details.aspx?id=55758";
        private const string WebView2Url = "https://go.microsoft.com/fwlink/p/?LinkId=2124703"; // Evergreen bootstrapper
        private const string WebView2ClientKey = "{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private static readonly Version MposMin = new Version(1, 14, 1);

        public static List<Prereq> CheckAll()
        {
            // Order is fixed: .NET Framework, POS for .NET, then WebView2.
            return new List<Prereq> { CheckDotNet48(), CheckMpos(), CheckWebView2() };
        }

        private static Prereq CheckDotNet48()
        {
            // A missing key, a non-integer Release value or any registry error leaves rel at 0,
            // which is below the threshold and reports Not installed.
            int rel = 0;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                    if (key != null) rel = (key.GetValue("Release") as int?) ?? 0;
            }
            catch { }
            bool ok = rel >= 528040;
            return new Prereq { Name = ".NET Framework 4.8", Installed = ok, Detail = ok ? "Installed" : "Not installed", DownloadUrl = DotNetUrl, CanAutoInstall = false };
        }

        private static Prereq CheckMpos()
        {
            // display-name substrings: "POS for .NET ..." / legacy "Point of Service"
            Version ver = FindUninstallVersion("POS for .NET", "Point of Service");
            // A found 1.14.0 gives the Detail "Found 1.14.0 — need 1.14.1", while no match at all
            // gives "Not installed".
            bool ok = ver != null && ver >= MposMin;
            string detail = ver == null ? "Not installed" : (ok ? "Installed " + ver : "Found " + ver + " — need " + MposMin);
            return new Prereq { Name = "MS POS for .NET " + MposMin, Installed = ok, Detail = detail, DownloadUrl = MposUrl, CanAutoInstall = false };
        }

        private static Prereq CheckWebView2()
        {
            // Wow6432Node path, the native view and HKCU.
            string[] candidates =
            {
                @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\" + WebView2ClientKey,
                @"SOFTWARE\Microsoft\EdgeUpdate\Clients\" + WebView2ClientKey
            };
            // Checked in order: the WOW6432Node path and the plain path under HKLM, then the plain
            // path under HKCU; the first non-empty pv value wins.
            string version = ReadFirstValue(
                new Tuple<RegistryHive, string>[]
                {
                    Tuple.Create(RegistryHive.LocalMachine, candidates[0]),
                    Tuple.Create(RegistryHive.LocalMachine, candidates[1]),
                    Tuple.Create(RegistryHive.CurrentUser,  candidates[1])
                }, "pv");
            bool ok = !string.IsNullOrEmpty(version) && version != "0.0.0.0";
            return new Prereq { Name = "WebView2 Runtime", Installed = ok, Detail = ok ? "Installed " + version : "Not installed", DownloadUrl = WebView2Url, CanAutoInstall = true };
        }

        //  Silently install WebView2 via the Evergreen bootstrapper — blocks until done. Returns true on success.
        public static bool InstallWebView2()
        {
            try
            {
                // The |= adds TLS 1.2 to the enabled protocols for the whole process without
                // dropping the ones already set.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                // A random folder name under the temp path keeps separate runs from overwriting
                // each other's installer.
                string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
                System.IO.Directory.CreateDirectory(dir);
                string exe = System.IO.Path.Combine(dir, "MicrosoftEdgeWebview2Setup.exe");
                using (var wc = new System.Net.WebClient()) wc.DownloadFile(WebView2Url, exe);
                var psi = new System.Diagnostics.ProcessStartInfo { FileName = exe, Arguments = "/silent /install", UseShellExecute = true };
                var p = System.Diagnostics.Process.Start(psi);
                // Process.Start returns null when no new process is started; that is treated as
                // failure because there is no exit code to read.
                if (p == null) return false;
                p.WaitForExit();
                // WaitForExit blocks the calling thread until the bootstrapper ends; only exit
                // code 0 counts as success, and any download or launch exception returns false.
                return p.ExitCode == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void OpenDownloadPage(string url)
        {
            try
            {
                // Shell execution hands the URL to its registered handler, normally the default
                // browser; failures are ignored, so the caller is never told whether a page
                // opened.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception) { }
        }

        // ---------------------------------------------------------------- registry helpers

        //  Highest DisplayVersion among Uninstall entries whose DisplayName contains any of the given substrings.
        private static Version FindUninstallVersion(params string[] matches)
        {
            // Both the native and the WOW6432Node Uninstall lists are scanned, so 32-bit and
            // 64-bit installs are both found.
            string[] uninstallKeys = { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" };
            Version best = null;
            foreach (var uninstallKey in uninstallKeys)
            {
                try
                {
                    using (var uninst = Registry.LocalMachine.OpenSubKey(uninstallKey))
                    {
                        if (uninst == null) continue;
                        // Each subkey has its own try, so one unreadable entry does not stop the
                        // scan of the rest.
                        foreach (var sub in uninst.GetSubKeyNames())
                        {
                            try
                            {
                                using (var k = uninst.OpenSubKey(sub))
                                {
                                    string name = k?.GetValue("DisplayName") as string;
                                    if (string.IsNullOrEmpty(name)) continue;
                                    bool hit = false;
                                    // The match is a case-insensitive substring test, so
                                    // "Microsoft POS for .NET 1.14" matches "POS for .NET".
                                    foreach (var m in matches) if (name.IndexOf(m, StringComparison.OrdinalIgnoreCase) >= 0) { hit = true; break; }
                                    if (!hit) continue;
                                    // DisplayVersion values that are missing or do not parse as a
                                    // Version are skipped; the highest parsed value across both
                                    // lists is kept, and null is returned when nothing matched.
                                    if (Version.TryParse(k.GetValue("DisplayVersion") as string, out var v))
                                        if (best == null || v > best) best = v;
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }
            return best;
        }

        private static string ReadFirstValue(Tuple<RegistryHive, string>[] candidates, string valueName)
        {
            foreach (var c in candidates)
            {
                try
                {
                    // RegistryView.Default follows the bitness of the running process.
                    using (var baseKey = RegistryKey.OpenBaseKey(c.Item1, RegistryView.Default))
                    using (var key = baseKey.OpenSubKey(c.Item2))
                    {
                        if (key == null) continue;
                        // The as string cast turns non-string values such as DWORDs into null, so
                        // they count as missing and the next candidate is tried.
                        string v = key.GetValue(valueName) as string;
                        if (!string.IsNullOrEmpty(v)) return v;
                    }
                }
                catch { }
            }
            // Null when no candidate held a non-empty string.
            return null;
        }
    }
}
