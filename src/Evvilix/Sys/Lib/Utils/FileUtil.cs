namespace Evvilix.Sys.Lib.Utils
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// File and path helpers. Paths may be written with '\' or '/'; both are turned into the
    /// separator of the platform.
    /// </summary>
    public static class FileUtil
    {
        public static string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string GetFileName(string path, bool withExtension)
        {
            return withExtension ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// Joins the parts with one separator between them. Null or empty parts are skipped, and
        /// the separators at the ends of the parts are folded, so JoinPath(@"C:\App", @"\Config\A")
        /// gives C:\App\Config\A on Windows and /app + Config\A gives /app/Config/A elsewhere.
        /// </summary>
        public static string JoinPath(params string[] parts)
        {
            StringBuilder path = new StringBuilder();
            foreach (string part in parts)
            {
                if (string.IsNullOrEmpty(part))
                    continue;

                string normalized = part.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
                if (path.Length > 0)
                {
                    normalized = normalized.TrimStart(Path.DirectorySeparatorChar);
                    if (normalized.Length == 0)
                        continue;
                    if (path[path.Length - 1] != Path.DirectorySeparatorChar)
                        path.Append(Path.DirectorySeparatorChar);
                }
                path.Append(normalized);
            }

            // A trailing separator is dropped unless it belongs to a root such as / or C:\.
            string result = path.ToString();
            string trimmed = result.TrimEnd(Path.DirectorySeparatorChar);
            if (trimmed.Length > 0 && !trimmed.EndsWith(":"))
                result = trimmed;
            return result;
        }

        /// <summary>
        /// Deletes the file when it exists.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (FileExist(path))
                File.Delete(path);
        }

        public static bool FileExist(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }
    }
}
