// Stand-in for System.Configuration.Install, whose Mono build runs no installer: the Linux build
// uses these in its place, so that a TransactedInstaller installs and removes the service through
// ServiceInstaller. Only the members the setup wizard calls.
namespace System.Configuration.Install
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;

    /// <summary>
    /// The command line of an install ("/name=value") and its log file.
    /// </summary>
    public class InstallContext
    {
        private readonly string _LogFilePath;
        private readonly StringDictionary _Parameters = new StringDictionary();

        public InstallContext(string logFilePath, string[] commandLine)
        {
            _LogFilePath = logFilePath;
            foreach (string argument in commandLine)
            {
                string name = argument.TrimStart('/', '-');
                int equals = name.IndexOf('=');
                if (equals < 0)
                    _Parameters[name] = "true";
                else
                    _Parameters[name.Substring(0, equals)] = name.Substring(equals + 1);
            }
        }

        public StringDictionary Parameters
        {
            get { return _Parameters; }
        }

        public void LogMessage(string message)
        {
            if (_LogFilePath != null)
                File.AppendAllText(_LogFilePath, message + Environment.NewLine);
        }
    }

    public class InstallerCollection : CollectionBase
    {
        public int Add(Installer installer)
        {
            return List.Add(installer);
        }

        public void AddRange(Installer[] installers)
        {
            foreach (Installer installer in installers)
                Add(installer);
        }
    }

    /// <summary>
    /// Runs its installers in order on install and commit, in reverse on uninstall and rollback,
    /// each with the same context.
    /// </summary>
    public class Installer : Component
    {
        private readonly InstallerCollection _Installers = new InstallerCollection();

        public InstallContext Context { get; set; }

        public InstallerCollection Installers
        {
            get { return _Installers; }
        }

        public virtual void Install(IDictionary stateSaver)
        {
            if (stateSaver == null)
                throw new ArgumentException("The saved state IDictionary is null.", "stateSaver");
            foreach (Installer installer in _Children(false))
                installer.Install(stateSaver);
        }

        public virtual void Commit(IDictionary savedState)
        {
            foreach (Installer installer in _Children(false))
                installer.Commit(savedState);
        }

        public virtual void Rollback(IDictionary savedState)
        {
            foreach (Installer installer in _Children(true))
                installer.Rollback(savedState);
        }

        public virtual void Uninstall(IDictionary savedState)
        {
            foreach (Installer installer in _Children(true))
                installer.Uninstall(savedState);
        }

        private List<Installer> _Children(bool reverse)
        {
            List<Installer> children = new List<Installer>();
            foreach (Installer installer in _Installers)
            {
                installer.Context = Context;
                children.Add(installer);
            }
            if (reverse)
                children.Reverse();
            return children;
        }
    }

    /// <summary>
    /// An install that either completes and is committed, or is rolled back.
    /// </summary>
    public class TransactedInstaller : Installer
    {
        public override void Install(IDictionary savedState)
        {
            try
            {
                base.Install(savedState);
            }
            catch (Exception e)
            {
                Context.LogMessage("An exception occurred during the Install phase: " + e.Message + Environment.NewLine + "The Rollback phase of the installation is beginning.");
                Rollback(savedState);
                throw new InvalidOperationException("The installation failed, and the rollback has been performed.", e);
            }
            Commit(savedState);
        }
    }
}
