// Stand-in for System.DirectoryServices with the ADSI WinNT provider, on a machine without it:
// "WinNT://machine/name,service" binds a service recorded in the host state folder (HostState),
// "WinNT://domain/name,user" an account listed in its accounts file. Only the members the setup
// wizard calls.
namespace System.DirectoryServices
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.WindowsHost;

    public class DirectoryEntry : Component
    {
        private readonly string _Path;
        private object _NativeObject;

        public DirectoryEntry(string path)
        {
            _Path = path;
        }

        /// <summary>
        /// The bound object: a WinNTService or a WinNTUser; throws as ADSI does when the path
        /// names nothing that exists.
        /// </summary>
        public object NativeObject
        {
            get
            {
                if (_NativeObject == null)
                    _NativeObject = _Bind();
                return _NativeObject;
            }
        }

        public static bool Exists(string path)
        {
            try
            {
                return new DirectoryEntry(path).NativeObject != null;
            }
            catch (COMException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the changed properties of a service back to its record.
        /// </summary>
        public void CommitChanges()
        {
            WinNTService service = NativeObject as WinNTService;
            if (service != null)
                HostState.WriteService(service.Name, service.Values);
        }

        private object _Bind()
        {
            // WinNT://<machine or domain>/<name>,<class>
            string prefix = "WinNT://";
            string rest = _Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? _Path.Substring(prefix.Length) : "";
            string[] parts = rest.Split('/', ',');
            if (parts.Length == 3)
            {
                if (string.Equals(parts[2], "service", StringComparison.OrdinalIgnoreCase))
                {
                    Dictionary<string, string> values = HostState.ReadService(parts[1]);
                    if (values != null)
                        return new WinNTService(parts[1], values);
                }
                else if (string.Equals(parts[2], "user", StringComparison.OrdinalIgnoreCase) && HostState.AccountExists(parts[0], parts[1]))
                    return new WinNTUser();
            }
            throw new COMException("The network path was not found: " + _Path, unchecked((int)0x80070035));
        }
    }

    /// <summary>
    /// A bound service. The codes are read as int, as the caller's enums are, and set as the long
    /// ADSI hands over.
    /// </summary>
    public class WinNTService
    {
        internal readonly string Name;
        internal readonly Dictionary<string, string> Values;

        internal WinNTService(string name, Dictionary<string, string> values)
        {
            Name = name;
            Values = values;
        }

        public object StartType
        {
            get { return int.Parse(Values["StartType"]); }
            set { Values["StartType"] = Convert.ToInt32(value).ToString(); }
        }

        public object ErrorControl
        {
            get { return int.Parse(Values["ErrorControl"]); }
            set { Values["ErrorControl"] = Convert.ToInt32(value).ToString(); }
        }

        public string Path
        {
            get { return Values["Path"]; }
            set { Values["Path"] = value; }
        }

        public string ServiceAccountName
        {
            get { return Values["ServiceAccountName"]; }
            set { Values["ServiceAccountName"] = value; }
        }
    }

    /// <summary>
    /// A bound user account.
    /// </summary>
    public class WinNTUser
    {
    }
}
