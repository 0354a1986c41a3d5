// Stand-in for the Windows host: where its state lives. One folder, named by WINDOWS_HOST_STATE
// (default ~/.windows-host), holds a file per service ("<name>.service", Key=Value lines) and the
// file "accounts" (one "DOMAIN\user password" per line), which logon.c reads too.
namespace System.WindowsHost
{
    using System.Collections.Generic;
    using System.IO;

    internal static class HostState
    {
        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("WINDOWS_HOST_STATE");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".windows-host");
                return folder;
            }
        }

        private static string ServiceFile(string serviceName)
        {
            return Path.Combine(Folder, serviceName + ".service");
        }

        /// <summary>
        /// The recorded values of the service, or null when it is not installed.
        /// </summary>
        public static Dictionary<string, string> ReadService(string serviceName)
        {
            string file = ServiceFile(serviceName);
            if (!File.Exists(file))
                return null;

            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    values[line.Substring(0, equals)] = line.Substring(equals + 1);
            }
            return values;
        }

        public static void WriteService(string serviceName, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Folder);
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> value in values)
                lines.Add(value.Key + "=" + value.Value);
            File.WriteAllLines(ServiceFile(serviceName), lines.ToArray());
        }

        public static void DeleteService(string serviceName)
        {
            File.Delete(ServiceFile(serviceName));
        }

        /// <summary>
        /// True when "DOMAIN\user" is listed in the accounts file (case-insensitively).
        /// </summary>
        public static bool AccountExists(string domain, string user)
        {
            string file = Path.Combine(Folder, "accounts");
            if (!File.Exists(file))
                return false;

            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Trim().Split(new char[] { ' ' }, 2);
                if (string.Equals(parts[0], domain + "\\" + user, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
