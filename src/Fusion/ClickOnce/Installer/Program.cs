/*
 * Installs or reinstalls Fusion through ClickOnce from the command line, or shows a setup window
 * when no action arguments are given. Main parses the arguments into Options. When running from
 * the per-user Apps\2.0 store, it relaunches a temp copy of itself and exits. Otherwise it shows a
 * notice and waits for a given process, then resolves the deployment URL. In Migrate and Repair
 * modes it removes the old install before installing again from that URL. Failures give exit code
 * 1 and, unless silent, a branded error dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Fusion.ClickOnce.Installer
{
    internal static class Program
    {
        private enum Mode { Install, Migrate, Repair }

        [STAThread]
        private static int Main(string[] rawArgs)
        {
            var opts = Parse(rawArgs);

            // The temp copy gets --relaunched appended, which stops it from relaunching again; a
            // true return means the copy is running and this process exits with 0.
            if (!opts.Relaunched && RelaunchFromTempIfNeeded(rawArgs))
                return 0;

            // Explicit shutdown mode means closing one of the dialogs below does not start
            // application shutdown before later ones appear.
            if (Application.Current == null)
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };

            // Only --mode, --wait and --silent set HasActionArgs, so a run with just --url or
            // --app shows the setup window instead of reinstalling.
            if (!opts.HasActionArgs)
            {
                SetupWindow.Show(opts.Url, opts.App);
                Environment.Exit(0);
            }

            try
            {
                if (!opts.Silent)
                    ShowNotice(opts);

                // Waits at most 30 seconds; a missing process, a timeout or any error just lets
                // execution continue.
                if (opts.WaitPid.HasValue)
                    WaitForExit(opts.WaitPid.Value, TimeSpan.FromSeconds(30));

                ClickOnceStore.KillDeploymentService();

                string url = opts.Url;
                // Only Migrate and Repair fall back to the installed URL; for example, --mode
                // repair without --url looks it up for opts.App and throws if none is found.
                if (string.IsNullOrWhiteSpace(url) && opts.Mode != Mode.Install)
                {
                    url = ClickOnceStore.ResolveDeploymentUrl(opts.App);
                    if (string.IsNullOrWhiteSpace(url))
                        throw new ArgumentException("No --url given and no installed deployment URL found for '" + opts.App + "'. Pass --url explicitly.");
                }

                if (opts.Mode != Mode.Install)
                    ClickOnceStore.RemoveInstall(opts.App, opts.PublicKeyToken);

                // In Install mode with no --url neither step runs, and Main still returns 0.
                if (!string.IsNullOrWhiteSpace(url))
                {
                    // Any result of TryInstall is left unchecked; Reinstall then runs with the
                    // same URL.
                    BrandedInstall.TryInstall(url, "Fusion", ProgressMessage(opts.Mode));
                    ClickOnceStore.Reinstall(url);
                }
                else if (opts.Mode != Mode.Install)
                {
                    throw new ArgumentException("A deployment --url is required to reinstall (mode " + opts.Mode + ").");
                }

                return 0;
            }
            catch (Exception ex)
            {
                // The exit code is 1 either way; --silent only suppresses the error dialog.
                if (!opts.Silent)
                    TryShow("Fusion", "Something went wrong reinstalling Fusion:\n\n" + ex.Message +
                                      "\n\nPlease contact support.");
                return 1;
            }
        }

        private static void ShowNotice(Options opts)
        {
            string title = "Fusion";
            string message = opts.Mode == Mode.Install
                ? "Fusion will now install and open. This only takes a moment."
                : (opts.Mode == Mode.Repair
                    ? "Fusion will now close, reinstall, and reopen to fix a problem with the installation. This only takes a moment."
                    : "Fusion needs to reinstall to finish an update. It will close, reinstall, and reopen automatically.");
            TryShow(title, message);
        }

        /// <summary>
        /// Exceptions from building or showing the dialog are swallowed, so a failing dialog cannot
        /// throw out of Main, even from the catch block there.
        /// </summary>
        private static void TryShow(string title, string message)
        {
            try { LorsaTix.RecreationManager.ClientApplication.FusionBrandedDialog.Show(title, message); } catch { }
        }

        private static string ProgressMessage(Mode mode)
        {
            switch (mode)
            {
                case Mode.Migrate: return "Updating Fusion. It will reopen when finished.";
                case Mode.Repair:  return "Reinstalling Fusion. It will reopen when finished.";
                default:           return "Installing Fusion. It will open when finished.";
            }
        }

        /// <summary>
        /// The timeout is passed as whole milliseconds, so 30 seconds becomes 30000; GetProcessById
        /// throws ArgumentException when no process has that id.
        /// </summary>
        private static void WaitForExit(int pid, TimeSpan timeout)
        {
            try
            {
                using (var p = Process.GetProcessById(pid))
                    p.WaitForExit((int)timeout.TotalMilliseconds);
            }
            catch (ArgumentException) { /* already exited */ }
            catch (Exception) { }
        }

        // Copies this exe to %TEMP% and relaunches from there, so the ClickOnce
        // deployment folder being mutated is not the folder this exe lives in.
        // Returns true if this process should exit immediately.
        private static bool RelaunchFromTempIfNeeded(string[] rawArgs)
        {
            try
            {
                // A case-insensitive prefix match against %LOCALAPPDATA%\Apps\2.0; any other
                // location returns false and the work runs in place, as does any exception below.
                string exe = Assembly.GetExecutingAssembly().Location;
                string appsRoot = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Apps", "2.0");
                if (!exe.StartsWith(appsRoot, StringComparison.OrdinalIgnoreCase))
                    return false;

                string dir = Path.Combine(Path.GetTempPath(), "FusionMigrator");
                Directory.CreateDirectory(dir);
                string copy = Path.Combine(dir, Path.GetFileName(exe));
                File.Copy(exe, copy, true);
                // The .config file is copied under the matching name, so the relaunched exe reads
                // the same configuration.
                string config = exe + ".config";
                if (File.Exists(config))
                    File.Copy(config, copy + ".config", true);

                var psi = new ProcessStartInfo
                {
                    FileName         = copy,
                    Arguments        = Quote(rawArgs) + " --relaunched",
                    UseShellExecute  = false,
                    WorkingDirectory = dir,
                };
                // Process.Start does not wait for the copy, so this process can exit while the
                // copy carries on.
                Process.Start(psi);
                return true;
            }
            catch (Exception) { return false; }
        }

        private sealed class Options
        {
            public Mode   Mode = Mode.Migrate;
            public string App = "Fusion";
            public string Url;
            public int?   WaitPid;
            public string PublicKeyToken;
            public bool   Silent;
            public bool   Relaunched;
            public bool   HasActionArgs;
        }

        /// <summary>
        /// Option names match case-insensitively and unknown arguments are ignored. A value option
        /// in last position has no value and is skipped, yet --mode and --wait still set
        /// HasActionArgs. For example, --wait abc consumes abc, leaves WaitPid null and still
        /// counts as an action.
        /// </summary>
        private static Options Parse(string[] args)
        {
            var o = new Options();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "--mode":  if (i + 1 < args.Length) o.Mode = ParseMode(args[++i]); o.HasActionArgs = true; break;
                    case "--url":   if (i + 1 < args.Length) o.Url = args[++i]; break;
                    case "--app":   if (i + 1 < args.Length) o.App = args[++i]; break;
                    case "--pkt":   if (i + 1 < args.Length) o.PublicKeyToken = args[++i]; break;
                    case "--wait":  if (i + 1 < args.Length) { int n; if (int.TryParse(args[++i], out n)) o.WaitPid = n; } o.HasActionArgs = true; break;
                    case "--silent": o.Silent = true; o.HasActionArgs = true; break;
                    case "--relaunched": o.Relaunched = true; break;
                }
            }
            return o;
        }

        /// <summary>
        /// Whitespace and case are ignored, so " Repair " gives Repair; anything else, including
        /// "migrate", gives Migrate.
        /// </summary>
        private static Mode ParseMode(string s)
        {
            switch (s.Trim().ToLowerInvariant())
            {
                case "install": return Mode.Install;
                case "repair":  return Mode.Repair;
                default:        return Mode.Migrate;
            }
        }

        /// <summary>
        /// Only empty arguments and arguments containing a space get quoted. Example: C:\My Dir\
        /// has one trailing backslash, so it becomes "C:\My Dir\\", which the relaunched process
        /// reads back as the original text.
        /// </summary>
        private static string Quote(string[] args)
        {
            var parts = new string[args.Length];
            // An empty argument is quoted so it is kept, and trailing backslashes inside quotes are
            // doubled so they don't escape the closing quote.
            for (int i = 0; i < args.Length; i++)
                parts[i] = args[i].Length == 0 || args[i].IndexOf(' ') >= 0
                    ? "\"" + args[i] + new string('\\', args[i].Length - args[i].TrimEnd('\\').Length) + "\""
                    : args[i];
            return string.Join(" ", parts);
        }
    }
}
