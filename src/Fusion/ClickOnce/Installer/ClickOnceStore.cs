using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;

#nullable enable

namespace Fusion.ClickOnce.Installer;

/// <summary>
/// One installed ClickOnce product, as shown in the installer's picker.
/// Identified by the app's deployment url, which is what ClickOnce removal and
/// the update check both key off.
/// </summary>
internal sealed class FusionInstall
{
    /// <summary>Human label for cards and the remembered-apps list.</summary>
    public string? Name;
    /// <summary>Deployment name (the .application file's identity).</summary>
    public string? DeploymentName;
    /// <summary>Assembly/shortcut identity name.</summary>
    public string? IdentityName;
    /// <summary>PublicKeyToken — identifies this deployment even when another product ships the same name.</summary>
    public string? PublicKeyToken;
    /// <summary>Deployment entry point (.../app.application).</summary>
    public string? Url;
    /// <summary>Version recorded at install time (null or empty = not installed on this PC).</summary>
    public string? InstalledVersion;
    /// <summary>Version the server is currently offering.</summary>
    public string? ServedVersion;
    /// <summary>True when this url is in the remembered list.</summary>
    public bool Remembered;

    public bool Installed => !string.IsNullOrEmpty(InstalledVersion);

    /// <summary>Title line for cards: prefers the deployment name, falling back to Name.</summary>
    public string Title => string.IsNullOrWhiteSpace(DeploymentName) ? Name! : DeploymentName!;

    /// <summary>
    /// Secondary identity line shown under the Title: Name and IdentityName where they
    /// differ from the Title. Null when there is nothing to add.
    /// </summary>
    public string? Subtitle
    {
        get
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(Name) && !string.Equals(Name, Title, StringComparison.OrdinalIgnoreCase)) parts.Add(Name!);
            if (!string.IsNullOrWhiteSpace(IdentityName) && !string.Equals(IdentityName, Title, StringComparison.OrdinalIgnoreCase)) parts.Add(IdentityName!);
            return parts.Count == 0 ? null : string.Join("  ·  ", parts);
        }
    }
}

/// <summary>
/// ClickOnce bookkeeping lives under the user's profile:
///   %LocalAppData%\Apps\2.0\  (Data\ + generated .exe shims — one subtree per app+version)
/// When a stale shim won't start, ClickOnce shows its stock "[App] Setup ..." wizard.
/// Clearing these lets a fresh install start clean.
/// </summary>
internal static class ClickOnceStore
{
    private static string StoreRoot
    {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps", "2.0"); }
    }

    /// <summary>
    /// dfsvc (ClickOnce Deployment Service) may be mid-download; kill it so it can't
    /// rewrite the store or Uninstall registry entries while we wipe them.
    /// </summary>
    public static void KillDeploymentService()
    {
        // Set only when at least one kill succeeded, so the settle pause below is skipped when
        // dfsvc was not running or every kill threw.
        bool killed = false;
        foreach (var p in Process.GetProcessesByName("dfsvc"))
        {
            // A process that exits on its own or refuses the kill throws here; that failure is
            // swallowed and the loop moves to the next instance.
            try { p.Kill(); p.WaitForExit(3000); killed = true; }
            catch { }
            finally { p.Dispose(); }
        }
        // Short pause after a kill so handles held by dfsvc are released before the store and
        // registry are wiped.
        if (killed) Thread.Sleep(750);
    }

    /// <summary>
    /// Remove cached app folders whose .application/.manifest files reference this product.
    /// This is what kills a stale shim pointing at an old (possibly dead) deployment URL.
    /// </summary>
    public static void RemoveAppCacheFolders(string match)
    {
        if (!Directory.Exists(StoreRoot)) return;

        // A set, because many files in one app folder can match and each folder should be deleted
        // only once.
        var victims = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var fi in SafeEnumerateFiles(StoreRoot))
        {
            // A match in the file name alone is enough; the file body is read only for .manifest
            // and .application files, which keeps the scan from opening every cached binary.
            bool hit = fi.Name.IndexOf(match, StringComparison.OrdinalIgnoreCase) >= 0;
            if (!hit)
            {
                var ext = fi.Extension.ToLowerInvariant();
                if (ext == ".manifest" || ext == ".application")
                    hit = FileContains(fi.FullName, match);
            }
            if (!hit) continue;

            // The whole app folder is deleted, not just the folder holding the matching file, so
            // no partial subtree is left behind; the store folders above it are left alone.
            var folder = TopLevelFolder(fi.FullName);
            if (folder != null) victims.Add(folder);
        }

        // Deletion waits until the scan finishes, because deleting folders while
        // SafeEnumerateFiles is still walking them would disturb the enumeration.
        foreach (var folder in victims)
            DeleteDirectoryWithRetry(folder);
    }

    /// <summary>
    /// Delete a stale ClickOnce app folder, retrying: a half-written manifest or a
    /// lingering holder (AV scan, file not yet flushed) can make the first attempt throw.
    /// A folder that still can't be removed is left behind rather than failing setup.
    /// </summary>
    private static void DeleteDirectoryWithRetry(string folder, int attempts = 3)
    {
        // With the default of 3 attempts, the first two failures sleep 500 ms each, so a folder
        // that stays locked costs about one second before it is left behind.
        for (int i = 0; i < attempts; i++)
        {
            try
            {
                // A folder that is already gone counts as success and ends the loop.
                if (Directory.Exists(folder)) Directory.Delete(folder, recursive: true);
                return;
            }
            catch (Exception) when (i < attempts - 1)
            {
                Thread.Sleep(500);
            }
            catch (Exception)
            {
                // final attempt failed — leave it behind
            }
        }
    }

    /// <summary>
    /// Remove the uninstall/SxS registry entries so the next install registers cleanly.
    /// </summary>
    public static void RemoveRegistryTraces(string match)
    {
        foreach (var root in new[]
        {
            @"Software\Classes\Software\Microsoft\Windows\CurrentVersion\Deployment\SideBySide\2.0\StoreCheck",
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall"
        })
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(root, writable: true);
            if (key == null) continue;

            // GetSubKeyNames returns a snapshot, so deleting subkeys inside this loop does not
            // disturb the iteration.
            foreach (var name in key.GetSubKeyNames())
            {
                // Match on the subkey name, DisplayName, AND the deployment url.
                string? displayName = null;
                string? url = null;
                // A subkey that can't be opened or read still gets a name-only match, because
                // displayName and url stay null.
                try
                {
                    using RegistryKey? sub = key.OpenSubKey(name);
                    if (sub != null)
                    {
                        displayName = sub.GetValue("DisplayName") as string;
                        url = sub.GetValue("UrlUpdateInfo") as string;
                    }
                }
                catch { }

                // Null parts join as empty strings, so a key with no DisplayName or UrlUpdateInfo
                // is still matched on its name. An empty match hits every subkey under both roots.
                if ((name + " " + displayName + " " + url).IndexOf(match, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // DeleteSubKeyTree removes the whole subtree; throwOnMissingSubKey is false
                    // because the key may already be gone.
                    try { key.DeleteSubKeyTree(name, throwOnMissingSubKey: false); }
                    catch (Exception) { }
                }
            }
        }
    }

    /// <summary>
    /// Stale shortcut/pin targets (.appref-ms pointing at the old deployment) also make
    /// Windows spawn the stock wizard on launch. Drop only the ones referencing this product.
    /// </summary>
    public static void RemoveShortcuts(string match)
    {
        foreach (var dir in new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
        })
        {
            if (!Directory.Exists(dir)) continue;

            foreach (var fi in SafeEnumerateFiles(dir))
            {
                // Only the file name is checked, not the shortcut body, so a shortcut renamed away
                // from the product name survives.
                if (fi.Extension.Equals(".appref-ms", StringComparison.OrdinalIgnoreCase) &&
                    fi.Name.IndexOf(match, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    try { fi.Delete(); }
                    catch (Exception) { }
                }
            }
        }
    }

    /// <summary>
    /// Installed version for this product, from ClickOnce's own uninstall registry entry
    /// (written by dfshim at install time). Only dfshim entries count — never an unrelated
    /// program that merely shares the name. Null when not installed.
    /// </summary>
    public static string? GetInstalledVersion(string match)
    {
        const string uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(uninstall);
        if (key == null) return null;

        foreach (var name in key.GetSubKeyNames())
        {
            try
            {
                using RegistryKey? sub = key.OpenSubKey(name);
                if (sub == null) continue;

                string? displayName = sub.GetValue("DisplayName") as string;
                string? uninstallString = sub.GetValue("UninstallString") as string;

                // The name must match and the entry must point at dfshim; DisplayVersion falls
                // back to "(unknown)", so an installed app with no recorded version still reads as
                // installed.
                if (string.IsNullOrEmpty(displayName)) continue;
                if (displayName.IndexOf(match, StringComparison.OrdinalIgnoreCase) < 0) continue;

                // Must be a ClickOnce (dfshim) entry, not some unrelated exe named the same.
                if (string.IsNullOrEmpty(uninstallString) ||
                    uninstallString.IndexOf("dfshim", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;

                // The first qualifying subkey wins, and subkey order is whatever the registry
                // returns.
                return sub.GetValue("DisplayVersion") as string ?? "(unknown)";
            }
            catch { }
        }
        return null;
    }

    /// <summary>
    /// Resolve the deployment url for this product. Order: (1) the target of a matching
    /// .appref-ms shortcut in the Start Menu or on the Desktop, (2) the UrlUpdateInfo of a
    /// matching Uninstall entry. Null when unresolvable.
    /// </summary>
    public static string? ResolveDeploymentUrl(string match)
    {
        // Shortcut takes priority (keeps the Start Menu shortcut targeting the current url).
        foreach (var dir in new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
        })
        {
            // Start Menu is scanned before Desktop, so a Start Menu shortcut wins when both exist.
            if (!Directory.Exists(dir)) continue;
            foreach (var fi in SafeEnumerateFiles(dir))
            {
                if (!fi.Extension.Equals(".appref-ms", StringComparison.OrdinalIgnoreCase)) continue;
                if (fi.Name.IndexOf(match, StringComparison.OrdinalIgnoreCase) < 0) continue;

                try
                {
                    // An .appref-ms body is "url#identity"; everything before the first '#' is the
                    // deployment url.
                    string body = File.ReadAllText(fi.FullName).Trim();
                    int hash = body.IndexOf('#');
                    string target = (hash >= 0 ? body.Substring(0, hash) : body).Trim();
                    // Targets that don't start with "http" are skipped, so a shortcut with no
                    // usable url falls through to the next one or to the registry lookup.
                    if (target.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        return target;
                }
                catch { }
            }
        }

        const string uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(uninstall);
        if (key != null)
        {
            foreach (var name in key.GetSubKeyNames())
            {
                try
                {
                    using RegistryKey? sub = key.OpenSubKey(name);
                    if (sub == null) continue;

                    string? displayName = sub.GetValue("DisplayName") as string;
                    string? url = sub.GetValue("UrlUpdateInfo") as string;

                    if (string.IsNullOrEmpty(url)) continue;
                    // Unlike GetInstalledVersion, this matches on the key name as well as
                    // DisplayName and does not require a dfshim UninstallString.
                    if ((name + " " + displayName).IndexOf(match, StringComparison.OrdinalIgnoreCase) >= 0)
                        return url;
                }
                catch { }
            }
        }

        return null;
    }

    /// <summary>
    /// Enumerate installed deployments of products whose names match the filter.
    ///
    /// Three sources, because not every install leaves the same traces: ClickOnce's
    /// Uninstall entry (name + url for most apps), the .appref-ms shortcuts, and — the
    /// LAST RESORT, for installs with no Uninstall entry — the store's own manifests,
    /// matched by publicKeyToken.
    /// </summary>
    public static List<InstalledDeployment> FindInstalls(string match)
    {
        var found = new List<InstalledDeployment>();

        const string uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(uninstall))
        {
            if (key != null)
            {
                foreach (var sn in key.GetSubKeyNames())
                {
                    try
                    {
                        using RegistryKey? sub = key.OpenSubKey(sn);
                        if (sub == null) continue;

                        string? displayName = sub.GetValue("DisplayName") as string;
                        string? uninstallString = sub.GetValue("UninstallString") as string;

                        if (string.IsNullOrEmpty(displayName)) continue;
                        if (displayName.IndexOf(match, StringComparison.OrdinalIgnoreCase) < 0) continue;

                        // Same dfshim filter as GetInstalledVersion, so an unrelated program
                        // sharing the name is never listed.
                        if (string.IsNullOrEmpty(uninstallString) ||
                            uninstallString.IndexOf("dfshim", StringComparison.OrdinalIgnoreCase) < 0)
                            continue;

                        // ParseIdentity returns null when there is no ShArpMaintain marker, which
                        // leaves IdentityName and PublicKeyToken null.
                        string? ident = ParseIdentity(uninstallString);
                        found.Add(new InstalledDeployment
                        {
                            Name = StripExt(displayName),
                            IdentityName = IdentityField(ident, null),
                            PublicKeyToken = IdentityField(ident, "PublicKeyToken"),
                            Version = sub.GetValue("DisplayVersion") as string ?? "(unknown)",
                            Url = (sub.GetValue("UrlUpdateInfo") as string ?? string.Empty).Trim()
                        });
                    }
                    catch { }
                }
            }
        }

        // Shortcuts fill in the url of Uninstall entries that carry none.
        List<ShortcutRef> shortcuts = EnumerateShortcuts(match);
        foreach (InstalledDeployment d in found)
        {
            if (!string.IsNullOrWhiteSpace(d.Url)) continue;
            // Uses a substring match of the deployment name inside the shortcut name. ShortcutRef
            // is a struct, so Find returns a default value with a null Url when nothing matches,
            // which the next line filters out.
            ShortcutRef s = shortcuts.Find(r => !string.IsNullOrWhiteSpace(r.Url) &&
                                                r.Name.IndexOf(d.Name, StringComparison.OrdinalIgnoreCase) >= 0);
            if (!string.IsNullOrWhiteSpace(s.Url)) d.Url = s.Url;
        }

        // Last resort: no Uninstall record at all — find the deployment through its
        // .appref-ms shortcut (target url + the identity params) and read its version
        // out of the ClickOnce store (the token picks the right product folder).
        if (found.Count == 0)
        {
            foreach (ShortcutRef s in shortcuts)
            {
                if (string.IsNullOrWhiteSpace(s.Url) || string.IsNullOrWhiteSpace(s.Identity)) continue;
                string token = IdentityField(s.Identity, "PublicKeyToken");
                // Skips a shortcut that has the same url and token as one already added, because
                // the Start Menu and the Desktop can both hold the same shortcut.
                if (found.Exists(f => string.Equals(f.Url, s.Url, StringComparison.OrdinalIgnoreCase) &&
                                      string.Equals(f.PublicKeyToken, token, StringComparison.OrdinalIgnoreCase)))
                    continue;                           // already covered
                string? version = VersionFromStore(token);
                // A shortcut can outlive its app; when no store folder carries the token, the
                // shortcut is not reported as an install.
                if (version == null) continue;          // not actually installed
                found.Add(new InstalledDeployment
                {
                    Name = StripExt(s.Name),
                    IdentityName = IdentityField(s.Identity, null),
                    PublicKeyToken = token,
                    Url = s.Url,
                    Version = version
                });
            }
        }

        return found;
    }

    /// <summary>
    /// Installed version of a specific deployment, read straight from its ClickOnce
    /// store manifests. Matches the product folder by its publicKeyToken (embedded in
    /// folder names: "X.app_TOKEN_version_hash"), then takes the assemblyIdentity version
    /// of the most recently written .exe.manifest. Null when not installed.
    /// </summary>
    private static string? VersionFromStore(string? publicKeyToken)
    {
        if (string.IsNullOrWhiteSpace(publicKeyToken) || !Directory.Exists(StoreRoot)) return null;

        // Underscores on both sides keep the token from matching inside a longer run of text in a
        // folder name.
        string tokenMark = "_" + publicKeyToken!.Trim() + "_";
        string? best = null;
        DateTime bestWritten = DateTime.MinValue;

        // SafeEnumerateDirectories walks every depth, so nested folders whose names carry the
        // token are checked too.
        foreach (string dir in SafeEnumerateDirectories(StoreRoot))
        {
            if (Path.GetFileName(dir).IndexOf(tokenMark, StringComparison.OrdinalIgnoreCase) < 0) continue;

            string[] manifests;
            try { manifests = Directory.GetFiles(dir, "*.exe.manifest"); }
            catch { continue; }

            foreach (string m in manifests)
            {
                string? v = ReadIdentityVersion(m);
                if (v == null) continue;

                DateTime written;
                try { written = File.GetLastWriteTimeUtc(m); }
                catch { written = DateTime.MinValue; }

                // Newest-written manifest wins; fall back to higher version for ties.
                bool newer = written > bestWritten;
                // On equal write times the higher parsed version wins, for example 1.2.10 over
                // 1.2.9. If either version fails to parse, the one already kept stays.
                if (!newer && written == bestWritten && best != null)
                    newer = System.Version.TryParse(v, out var a) && System.Version.TryParse(best, out var b) && a > b;
                // Accepts the first readable version even when its write time is MinValue.
                if (newer || best == null)
                {
                    best = v;
                    bestWritten = written;
                }
            }
        }
        return best;
    }

    private static string? ReadIdentityVersion(string manifestPath)
    {
        try
        {
            foreach (var el in XDocument.Load(manifestPath).Descendants())
            {
                // Matched by local name so any manifest namespace works; the first
                // assemblyIdentity with a version is taken.
                if (el.Name.LocalName != "assemblyIdentity") continue;
                var ver = el.Attribute("version");
                if (ver != null && !string.IsNullOrWhiteSpace(ver.Value)) return ver.Value;
            }
        }
        catch (Exception) { }
        return null;
    }

    /// <summary>
    /// Remove ONE deployment: pass the publicKeyToken to keep sibling installs
    /// (other apps sharing the publisher name) untouched; null falls back to the
    /// name-only sweep.
    /// </summary>
    public static void RemoveInstall(string match, string? publicKeyToken)
    {
        // Without a token, removal falls back to the broad name sweep, which can also hit other
        // products whose names contain the match.
        if (string.IsNullOrWhiteSpace(publicKeyToken))
        {
            RemoveAppCacheFolders(match);
            RemoveRegistryTraces(match);
            RemoveShortcuts(match);
        }
        else
        {
            RemoveAppCacheFoldersForToken(publicKeyToken!);
            RemoveRegistryTracesForToken(publicKeyToken!);
            RemoveShortcutsForToken(match, publicKeyToken!);
        }
        // Runs on both paths, and it clears the online cache for every deployment, not only this
        // one.
        CleanOnlineAppCache();
    }

    private static void RemoveAppCacheFoldersForToken(string token)
    {
        if (!Directory.Exists(StoreRoot)) return;
        string tokenMark = "_" + token.Trim() + "_";
        var victims = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Unlike RemoveAppCacheFolders, this matches on directory names at any depth, so a nested
        // matching folder can be added beside its parent. Deleting the parent first just makes the
        // later delete find nothing.
        foreach (string dir in SafeEnumerateDirectories(StoreRoot))
            if (Path.GetFileName(dir).IndexOf(tokenMark, StringComparison.OrdinalIgnoreCase) >= 0)
                victims.Add(dir);
        foreach (string folder in victims)
            DeleteDirectoryWithRetry(folder);
    }

    private static void RemoveRegistryTracesForToken(string token)
    {
        const string uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(uninstall, writable: true);
        if (key == null) return;
        foreach (string name in key.GetSubKeyNames())
        {
            string? us = null;
            try
            {
                using RegistryKey? sub = key.OpenSubKey(name);
                if (sub != null) us = sub.GetValue("UninstallString") as string;
            }
            catch { continue; }
            // Both dfshim and the token must appear in UninstallString, so entries from other
            // publishers are left alone.
            if (!string.IsNullOrWhiteSpace(us) &&
                us!.IndexOf("dfshim", StringComparison.OrdinalIgnoreCase) >= 0 &&
                us.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                try { key.DeleteSubKeyTree(name, throwOnMissingSubKey: false); }
                catch (Exception) { }
            }
        }
    }

    private static void RemoveShortcutsForToken(string match, string token)
    {
        // Shortcuts are first filtered by name through match, then by the token in their identity.
        foreach (ShortcutRef s in EnumerateShortcuts(match))
        {
            if (!string.IsNullOrWhiteSpace(s.Identity) &&
                s.Identity!.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                try { File.Delete(s.Path); }
                catch (Exception) { }
            }
        }
    }

    // "... ShArpMaintain Name.app, Version=…, PublicKeyToken=…, type=win32" → the identity
    // part after the ShArpMaintain marker.
    private static string? ParseIdentity(string? uninstallString)
    {
        if (string.IsNullOrWhiteSpace(uninstallString)) return null;
        int marker = uninstallString!.IndexOf("ShArpMaintain", StringComparison.OrdinalIgnoreCase);
        if (marker < 0) return null;
        // Trims the trailing quote left by a quoted identity argument.
        return uninstallString.Substring(marker + "ShArpMaintain".Length).Trim().Trim('"');
    }

    /// <summary>field null → the identity's first part without ".application";
    /// else the named key's value (eg "PublicKeyToken").</summary>
    private static string? IdentityField(string? identity, string? field)
    {
        if (string.IsNullOrWhiteSpace(identity)) return null;
        string[] parts = identity!.Split(',');
        // The first comma-separated part is the deployment name, for example
        // "Name.app.application" becomes "Name.app".
        if (field == null) return StripExt(parts[0].Trim());
        foreach (string raw in parts)
        {
            string part = raw.Trim();
            // Requires "=" right after the key, so "PublicKeyToken=" does not match a longer key
            // that only starts with the same text.
            if (part.StartsWith(field + "=", StringComparison.OrdinalIgnoreCase))
            {
                string v = part.Substring(field.Length + 1).Trim();
                // An empty value counts as absent.
                return v.Length == 0 ? null : v;
            }
        }
        return null;
    }

    private struct ShortcutRef { public string? Name; public string? Url; public string? Identity; public string? Path; }

    private static List<ShortcutRef> EnumerateShortcuts(string match)
    {
        var list = new List<ShortcutRef>();
        foreach (var dir in new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
        })
        {
            if (!Directory.Exists(dir)) continue;
            foreach (var fi in SafeEnumerateFiles(dir))
            {
                if (!fi.Extension.Equals(".appref-ms", StringComparison.OrdinalIgnoreCase)) continue;
                if (fi.Name.IndexOf(match, StringComparison.OrdinalIgnoreCase) < 0) continue;
                string? url = null;
                string? identity = null;
                try
                {
                    string body = File.ReadAllText(fi.FullName).Trim();
                    int hash = body.IndexOf('#');
                    string target = (hash >= 0 ? body.Substring(0, hash) : body).Trim();
                    if (target.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = target;
                    // The identity is kept even when the url part isn't http, but the last-resort
                    // path in FindInstalls skips an entry that lacks either one.
                    if (hash >= 0) identity = body.Substring(hash + 1).Trim();
                }
                catch { }
                // Shortcuts whose body could not be read are still listed, with a null Url and
                // Identity.
                list.Add(new ShortcutRef
                {
                    Name = Path.GetFileNameWithoutExtension(fi.Name),
                    Url = url,
                    Identity = identity,
                    Path = fi.FullName
                });
            }
        }
        return list;
    }

    private static string StripExt(string name)
    {
        if (string.IsNullOrEmpty(name)) return string.Empty;
        if (!name.EndsWith(".application", StringComparison.OrdinalIgnoreCase)) return name;
        return name.Substring(0, name.Length - ".application".Length);
    }

    /// <summary>
    /// Version the server is currently offering: the first assemblyIdentity version in
    /// the live .application. Network failure returns null rather than throwing.
    /// </summary>
    public static string? GetServedVersion(string url)
    {
        try
        {
            // OR-ing in TLS 1.2 adds it to the process-wide protocol set instead of replacing the
            // existing ones.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            string text;
            using (var client = new WebClient())
            {
                text = client.DownloadString(url);
            }
            // DTDs are prohibited and no resolver is set, so the downloaded XML cannot pull in
            // external entities.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using var reader = XmlReader.Create(new StringReader(text), settings);
            foreach (var el in XDocument.Load(reader).Descendants())
            {
                if (el.Name.LocalName != "assemblyIdentity") continue;
                var ver = el.Attribute("version");
                if (ver != null && !string.IsNullOrWhiteSpace(ver.Value)) return ver.Value;
            }
            return null;
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Clear ClickOnce's application/update cache for EVERY deployment
    /// (rundll32 dfshim CleanOnlineAppCache) so the next install/repair
    /// re-fetches the manifest fresh instead of resuming a stale one.
    /// </summary>
    public static void CleanOnlineAppCache()
    {
        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = "rundll32.exe",
                Arguments = "dfshim.dll,CleanOnlineAppCache",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using Process? p = Process.Start(psi);
            // Waits up to 15 s; on a timeout the removal carries on while the cache clean may
            // still be running.
            p?.WaitForExit(15000);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Hand the deployment url to dfshim to install it; returns without waiting.
    ///
    /// The URL MUST start with "http" or "https" — that's how ClickOnce recognizes a
    /// deployment URL.
    /// </summary>
    public static void Reinstall(string url)
    {
        var psi = new ProcessStartInfo
        {
            FileName = "rundll32.exe",
            Arguments = "dfshim.dll,ShOpenVerbApplication " + url,
            UseShellExecute = false
        };
        Process.Start(psi);
    }

    /// <summary>
    /// App folder holding the given file: the outermost folder under the store named in the
    /// "X.app_TOKEN_version_hash" form (…\2.0\…\&lt;app folder&gt;). The folders above it are
    /// shared by every ClickOnce app. Null when the file isn't under such a folder.
    /// </summary>
    private static string? TopLevelFolder(string fileFullPath)
    {
        string root = StoreRoot;
        // A plain prefix test; paths from SafeEnumerateFiles(StoreRoot) always start with the
        // root.
        if (!fileFullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return null;
        string[] rel = fileFullPath.Substring(root.Length)
            .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
        // The last part is the file itself, so the store root is never chosen for deletion.
        string folder = root;
        for (int i = 0; i < rel.Length - 1; i++)
        {
            folder = Path.Combine(folder, rel[i]);
            if (rel[i].IndexOf('_') >= 0) return folder;
        }
        return null;
    }

    private static bool FileContains(string path, string match)
    {
        try { return File.ReadAllText(path).IndexOf(match, StringComparison.OrdinalIgnoreCase) >= 0; }
        catch { return false; }
    }

    private static IEnumerable<string> SafeEnumerateDirectories(string root)
    {
        var pending = new Stack<string>();
        pending.Push(root);
        while (pending.Count > 0)
        {
            string dir = pending.Pop();
            string[] subs;
            // Unreadable directories are skipped along with everything under them.
            try { subs = Directory.GetDirectories(dir); }
            catch { continue; }
            foreach (var s in subs)
            {
                pending.Push(s);
                yield return s;
            }
        }
    }

    private static IEnumerable<FileInfo> SafeEnumerateFiles(string root)
    {
        var pending = new Stack<string>();
        pending.Push(root);
        while (pending.Count > 0)
        {
            string dir = pending.Pop();
            string[] subs;
            try { subs = Directory.GetDirectories(dir); }
            catch { subs = Array.Empty<string>(); }
            foreach (var s in subs) pending.Push(s);

            string[] files;
            try { files = Directory.GetFiles(dir); }
            catch { continue; }
            foreach (var f in files)
            {
                FileInfo? fi = null;
                try { fi = new FileInfo(f); }
                catch { }
                if (fi != null) yield return fi;
            }
        }
    }
}
