using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Microsoft.Win32;

#nullable enable

namespace Fusion.ClickOnce.Installer
{
    /// <summary>
    /// Multi-install capability flag — true only when the installer's own .config
    /// carries the EnableMultipleInstalls appSettings key set to true; otherwise
    /// false and the Add-another surfaces are hidden.
    /// </summary>
    internal static class MultiInstall
    {
        /// <summary>
        /// Cached after the first read, so a config change takes effect only after a restart.
        /// </summary>
        private static bool? _enabled;
        public static bool Enabled
        {
            get
            {
                if (_enabled == null) _enabled = ReadFlag("EnableMultipleInstalls");
                return _enabled.Value;
            }
        }

        /// <summary>
        /// Whether the Add-another flow can actually work yet. Hard-disabled for now.
        /// </summary>
        public static bool CanAdd => false;

        private static bool ReadFlag(string key)
        {
            try
            {
                string? v = ConfigurationManager.AppSettings[key];
                // Only a value that parses as true turns the flag on, case-insensitively; a
                // missing or malformed value, or a config read error, gives false.
                return !string.IsNullOrWhiteSpace(v) && bool.TryParse(v!.Trim(), out bool b) && b;
            }
            catch (Exception) { return false; }
        }
    }

    /// <summary>
    /// Multi-install support. Installed products and their update URLs are discovered
    /// from ClickOnce's own traces (the Uninstall list's UrlUpdateInfo + shortcut
    /// identities); urls of apps that aren't installed can't be rediscovered, which is
    /// what the persisted installs.txt list is for.
    /// </summary>
    internal static class InstallList
    {
        private const string ListFile = "installs.txt";

        private static string ListPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fusion", ListFile);

        /// <summary>
        /// Assemble the picker contents: discovered installs + remembered urls + the
        /// installer's seed url, deduped by url; installed first, then alphabetical.
        /// </summary>
        public static List<FusionInstall> Load(string app, string? seedUrl)
        {
            var list = new List<FusionInstall>();

            foreach (InstalledDeployment d in ClickOnceStore.FindInstalls(app))
            {
                string u = (d.Url ?? string.Empty).Trim();
                list.Add(new FusionInstall
                {
                    Name = u.Length > 0 ? DeriveName(u) : d.Name,
                    DeploymentName = d.Name,
                    IdentityName = d.IdentityName,
                    PublicKeyToken = d.PublicKeyToken,
                    Url = u,
                    InstalledVersion = d.Version
                });
            }

            foreach (var kv in ReadRemembered() ?? new List<KeyValuePair<string, string>>())
            {
                // A remembered url that is already installed only marks the existing card; it is
                // not added a second time.
                FusionInstall? existing = FindByUrl(list, kv.Value);
                // Url matching ignores case, the same rule used in Remember and Forget.
                if (existing != null) { existing.Remembered = true; continue; }
                list.Add(new FusionInstall
                {
                    Name = string.IsNullOrWhiteSpace(kv.Key) ? DeriveName(kv.Value) : kv.Key,
                    Url = kv.Value.Trim(),
                    Remembered = true
                });
            }

            // The seed url is added only when neither discovery nor the remembered list already
            // has it.
            if (!string.IsNullOrWhiteSpace(seedUrl) && FindByUrl(list, seedUrl) == null)
                list.Add(new FusionInstall { Name = DeriveName(seedUrl!), Url = seedUrl!.Trim() });

            // Installed cards first, then alphabetical.
            list.Sort((a, b) => a.Installed == b.Installed
                ? string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase)
                : (a.Installed ? -1 : 1));
            return list;
        }

        private static FusionInstall? FindByUrl(List<FusionInstall> list, string? url)
        {
            string wanted = (url ?? string.Empty).Trim();
            // An empty url never matches, so cards without a url are never merged together.
            if (wanted.Length == 0) return null;
            return list.Find(f => string.Equals(f.Url, wanted, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Remember a non-installed url for future passes (Add another flow: you
        /// pasted a link for an app this PC doesn't have yet). No-op without a url.
        /// Dedupe by url (not name): one app can be installed from several urls —
        /// each one remembers separately.
        /// </summary>
        public static void Remember(string? name, string? url)
        {
            url = (url ?? string.Empty).Trim();
            if (url.Length == 0) return;

            var entries = ReadRemembered();
            // An unreadable list is left as it is rather than rewritten without its entries.
            if (entries == null) return;
            foreach (var kv in entries)
            {
                if (string.Equals(kv.Value, url, StringComparison.OrdinalIgnoreCase)) return; // already there
            }
            // A blank name is replaced with DeriveName, so a written line always has a non-empty
            // name.
            entries.Add(new KeyValuePair<string, string>(string.IsNullOrWhiteSpace(name) ? DeriveName(url) : name!.Trim(), url));
            WriteRemembered(entries);
        }

        /// <summary>
        /// Forget a url permanently (removed from this PC).
        /// </summary>
        public static void Forget(string? url)
        {
            url = (url ?? string.Empty).Trim();
            if (url.Length == 0) return;

            var entries = ReadRemembered();
            if (entries == null) return;
            // Removes every line with this url, including duplicates entered by hand in the file.
            entries.RemoveAll(e => string.Equals(e.Value, url, StringComparison.OrdinalIgnoreCase));
            WriteRemembered(entries);
        }

        /// <summary>
        /// "test.shopclick.example" → "test": the first host label with a trailing "click"
        /// brand stripped; hosts whose first label doesn't end in "click" keep the whole host.
        /// Localhost urls keep their host:port ("localhost:1340") so two dev servers stay
        /// distinguishable; a dev-server deployment gets a "(dev)" tag.
        /// </summary>
        public static string DeriveName(string url)
        {
            try
            {
                var u = new Uri((url ?? string.Empty).Trim());
                string host = u.Host;

                if (u.IsLoopback)
                    return u.IsDefaultPort ? host : host + ":" + u.Port;

                string firstLabel = host.Split('.')[0];
                // The length check stops a label that is exactly "click" from becoming empty; that
                // case keeps the whole host.
                string name = firstLabel.EndsWith("click", StringComparison.OrdinalIgnoreCase) && firstLabel.Length > "click".Length
                    ? firstLabel.Substring(0, firstLabel.Length - "click".Length)
                    : host;
                // The "(dev)" tag is added after the name is chosen, so it applies whether or not
                // "click" was stripped.
                if (host.EndsWith("devhost.example", StringComparison.OrdinalIgnoreCase)) name += "  (dev)";
                return name;
            }
            catch { return "Fusion"; }
        }

        // --- Remembered urls file: one "name|url" per line, "#" comments ---

        /// <summary>
        /// Null when the file exists but can't be read.
        /// </summary>
        private static List<KeyValuePair<string, string>>? ReadRemembered()
        {
            var entries = new List<KeyValuePair<string, string>>();
            try
            {
                string path = ListPath;
                if (!File.Exists(path)) return entries;
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = (raw ?? string.Empty).Trim();
                    // Lines starting with "#" are skipped, which drops the header that
                    // WriteRemembered writes.
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    int bar = line.IndexOf('|');
                    // A line with no "|" is a bare url with a null name, and Load then derives a
                    // name from the url.
                    string? name = bar >= 0 ? line.Substring(0, bar).Trim() : null;
                    string url = bar >= 0 ? line.Substring(bar + 1).Trim() : line;
                    if (url.Length > 0) entries.Add(new KeyValuePair<string, string>(name!, url));
                }
            }
            catch (Exception) { return null; }
            return entries;
        }

        private static void WriteRemembered(List<KeyValuePair<string, string>> entries)
        {
            try
            {
                string path = ListPath;
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                var lines = new List<string> { "# Fusion setup — remembered deployments (name|url)" };
                foreach (var kv in entries) lines.Add((kv.Key ?? string.Empty) + "|" + kv.Value);
                // The whole file is rewritten each time; a write that fails leaves the old file
                // and is ignored.
                File.WriteAllLines(path, lines.ToArray());
            }
            catch (Exception) { /* remembering is best-effort */ }
        }
    }
}
