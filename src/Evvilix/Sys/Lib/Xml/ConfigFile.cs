namespace Evvilix.Sys.Lib.Xml
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Loads and saves one object as an XML document through XmlSerializer.
    /// </summary>
    public class ConfigFile<T> where T : class
    {
        private readonly string _Path;

        public ConfigFile(string path)
        {
            _Path = path;
        }

        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        public T LoadConfiguration()
        {
            if (!File.Exists(_Path))
                return null;

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = File.OpenRead(_Path))
                return (T)serializer.Deserialize(stream);
        }

        /// <summary>
        /// Writes the document, replacing the file and creating its folder when needed.
        /// </summary>
        public void SaveConfiguration(T configuration)
        {
            string folder = Path.GetDirectoryName(_Path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = File.Create(_Path))
                serializer.Serialize(stream, configuration);
        }
    }
}
