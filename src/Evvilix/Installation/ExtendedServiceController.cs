/*
 * Adds service settings that ServiceController lacks (start type, error control, binary path and
 * logon account) by binding the service through the ADSI WinNT provider and calling its native COM
 * object through late-bound reflection. The constructor binds once and caches the entry, the
 * native object and its type for every property. Each setter writes one property and commits at
 * once, so several assignments mean several separate writes. Dispose releases the cached entry and
 * native object along with the base controller.
 */
namespace Evvilix.Installation
{
    using System;
    using System.DirectoryServices;
    using System.Reflection;
    using System.ServiceProcess;

    using Evvilix.Sys.Lib.Utils;

    public class ExtendedServiceController : ServiceController, IDisposable
    {
        private DirectoryEntry _adsEntry;
        private string _adsPath;
        private object _adsNative;
        private Type _adsType;
        private bool _disposed;

        public ExtendedServiceController(string serviceName)
            : base(serviceName)
        {
            // Reading NativeObject forces the bind here, so a missing service or failed lookup
            // surfaces from the constructor rather than from the first property access.
            _adsPath = _GetAdsPath(serviceName);
            _adsEntry = new DirectoryEntry(_adsPath);
            _adsNative = _adsEntry.NativeObject;
            _adsType = _adsNative.GetType();
        }

        public new ServiceStatus Status
        {
            get { return (ServiceStatus)base.Status; }
        }

        public ServiceStartType StartType
        {
            get
            {
                return (ServiceStartType)
                    _adsType.InvokeMember("StartType", BindingFlags.GetProperty, null, _adsNative, null);
            }
            set
            {
                // The enum is widened to long before being handed to the COM property, and
                // CommitChanges then pushes the change immediately.
                _adsType.InvokeMember("StartType", BindingFlags.SetProperty, null, _adsNative, new object[1] { (long)value });
                _adsEntry.CommitChanges();
            }
        }

        public ServiceErrorControl ErrorControl
        {
            get
            {
                return (ServiceErrorControl)
                    _adsType.InvokeMember("ErrorControl", BindingFlags.GetProperty, null, _adsNative, null);
            }
            set
            {
                _adsType.InvokeMember("ErrorControl", BindingFlags.SetProperty, null, _adsNative, new object[1] { (long)value });
                _adsEntry.CommitChanges();
            }
        }

        public string Path
        {
            get
            {
                string path = (string)_adsType.InvokeMember("Path", BindingFlags.GetProperty, null, _adsNative, null);
                // Only leading and trailing spaces and quotes are stripped, so a value stored as
                // "C:\Svc\svc.exe" comes back as C:\Svc\svc.exe, but a value with trailing
                // arguments keeps its inner quote.
                path = path.Trim(new char[] { ' ', '"' });
                return path;
            }
            set
            {
                // The value is written as given, without the quoting the getter strips.
                _adsType.InvokeMember("Path", BindingFlags.SetProperty, null, _adsNative, new object[1] { value });
                _adsEntry.CommitChanges();
            }
        }

        public string AccountName
        {
            get
            {
                return (string)_adsType.InvokeMember("ServiceAccountName", BindingFlags.GetProperty, null, _adsNative, null);
            }
            set
            {
                _adsType.InvokeMember("ServiceAccountName", BindingFlags.SetProperty, null, _adsNative, new object[1] { value });
                _adsEntry.CommitChanges();
            }
        }

        public static bool Exists(string serviceName)
        {
            try
            {
                // Any failure during the lookup is reported as false, so an error is
                // indistinguishable from an absent service.
                return DirectoryEntry.Exists(_GetAdsPath(serviceName));
            }
            catch
            {
                return false;
            }
        }

        private static string _GetAdsPath(string serviceName)
        {
            return String.Format("WinNT://{0}/{1},service", Environment.MachineName, serviceName);
        }

        #region IDisposable Members

        /// <summary>
        /// Guarded so repeated Dispose calls release the ADSI entry and native object only once;
        /// the finalizer leaves them to their own finalizers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    Utilities.DisposeObject(_adsEntry);
                    Utilities.DisposeObject(_adsNative);
                }
                _disposed = true;
            }
        }

        ~ExtendedServiceController()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
