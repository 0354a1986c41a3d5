// Stand-in for System.ServiceProcess on a machine without the Windows service control manager:
// services are recorded in the host state folder (HostState) and their status is only recorded,
// no process is started. Only the members the setup wizard calls.
namespace System.ServiceProcess
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.WindowsHost;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public enum ServiceStartMode
    {
        Automatic = 2
    }

    public enum ServiceAccount
    {
        User = 3
    }

    public class ServiceController : Component
    {
        private readonly string _ServiceName;

        public ServiceController(string name)
        {
            _ServiceName = name;
        }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)int.Parse(_Read()["Status"]); }
        }

        /// <summary>
        /// The status is read anew on every call, so there is nothing to refresh.
        /// </summary>
        public void Refresh()
        {
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("Cannot start service " + _ServiceName + ": an instance of the service is already running.");
            // Sets Running at once and starts no process, while the real Start only sends the
            // start request and returns, often while the status is still StartPending.
            _SetStatus(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Cannot stop service " + _ServiceName + ": the service has not been started.");
            _SetStatus(ServiceControllerStatus.Stopped);
        }

        private Dictionary<string, string> _Read()
        {
            Dictionary<string, string> values = HostState.ReadService(_ServiceName);
            if (values == null)
                throw new InvalidOperationException("Service " + _ServiceName + " was not found on computer '.'.");
            return values;
        }

        private void _SetStatus(ServiceControllerStatus status)
        {
            Dictionary<string, string> values = _Read();
            values["Status"] = ((int)status).ToString();
            HostState.WriteService(_ServiceName, values);
        }
    }

    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Records the service with the install context's assemblypath and username, stopped.
    /// </summary>
    public class ServiceInstaller : Installer
    {
        public string Description { get; set; }
        public string ServiceName { get; set; }
        public ServiceStartMode StartType { get; set; }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            if (HostState.ReadService(ServiceName) != null)
                throw new InvalidOperationException("The specified service already exists: " + ServiceName);

            Dictionary<string, string> values = new Dictionary<string, string>();
            values["Status"] = ((int)ServiceControllerStatus.Stopped).ToString();
            values["StartType"] = ((int)StartType).ToString();
            values["ErrorControl"] = "1";
            values["Path"] = "\"" + Context.Parameters["assemblypath"] + "\"";
            values["ServiceAccountName"] = Context.Parameters["username"];
            HostState.WriteService(ServiceName, values);
            Context.LogMessage("Service " + ServiceName + " has been successfully installed.");
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            HostState.DeleteService(ServiceName);
            Context.LogMessage("Service " + ServiceName + " was successfully removed from the system.");
        }
    }
}
