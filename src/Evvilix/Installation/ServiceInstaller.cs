/*
 * Describes one Windows service that runs under a user account and starts automatically. It also
 * offers static Install and UnInstall helpers that drive it through a TransactedInstaller with
 * command-line style arguments. Each helper writes a log file beside the assembly, copies it to
 * the caller's writer afterwards and returns false instead of throwing.
 */
namespace Evvilix.Installation
{
    using System.Collections;
    using System.Configuration.Install;
    using System.ComponentModel;
    using System.IO;
    using System.ServiceProcess;

    using Evvilix.Sys.Lib.Utils;

    public class ServiceInstaller : Installer
    {
        private System.ComponentModel.Container components = null;
        private System.ServiceProcess.ServiceInstaller FusionServiceInstaller;
        private System.ServiceProcess.ServiceProcessInstaller FusionServiceProcessInstaller;

        public ServiceInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Username and password travel as context parameters because the process installer leaves
        /// its own Username and Password null; assemblypath tells the service installer which
        /// executable to register.
        /// </summary>
        public static bool Install(string assemblyPath, string userName, string password, TextWriter log)
        {
            string installationLogFile = null;

            try
            {
                // Install
                ArrayList arguments = new ArrayList();
                arguments.Add("/install");
                arguments.Add("/assemblypath=" + assemblyPath);
                arguments.Add("/username=" + userName);
                arguments.Add("/password=" + password);

                string installationLogDirectory = FileUtil.GetDirectoryName(assemblyPath);
                string installationLogName = FileUtil.GetFileName(assemblyPath, false) + ".Install.Log";
                installationLogFile = FileUtil.JoinPath(installationLogDirectory, installationLogName);

                // Removing an earlier log keeps the text copied to the caller limited to this run.
                FileUtil.DeleteFile(installationLogFile);

                // Setup the installtion
                using (TransactedInstaller installer = new TransactedInstaller())
                {
                    // InstallContext parses each /key=value argument into its Parameters and logs
                    // to the given file.
                    installer.Context = new InstallContext(installationLogFile, (string[])arguments.ToArray(typeof(string)));
                    installer.Installers.Add(new ServiceInstaller());

                    // Start the installation
                    Hashtable state = new Hashtable();
                    // If any step fails, TransactedInstaller rolls back all child installers and
                    // then throws, which the catch below turns into false; the state dictionary
                    // carries what rollback or commit needs.
                    installer.Install(state);
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on success and failure alike, so the caller gets the log whether or not
                // installation succeeded; errors reading it are swallowed so they cannot replace
                // the result.
                if (log != null && FileUtil.FileExist(installationLogFile))
                {
                    try
                    {
                        // Passing true lets StreamReader detect the encoding from a byte order
                        // mark.
                        using (StreamReader reader = new StreamReader(installationLogFile, true))
                        {
                            log.WriteLine(reader.ReadToEnd());
                        }
                    }
                    catch
                    {
                        // Ignore any exceptions
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors Install but passes no credentials and no saved state, and logs to a
        /// .UnInstall.Log file.
        /// </summary>
        public static bool UnInstall(string assemblyPath, TextWriter log)
        {
            string uninstallationLogFile = null;

            try
            {
                // UnInstall
                ArrayList arguments = new ArrayList();
                arguments.Add("/uninstall");
                arguments.Add("/assemblypath=" + assemblyPath);

                string uninstallationLogDirectory = FileUtil.GetDirectoryName(assemblyPath);
                string uninstallationLogName = FileUtil.GetFileName(assemblyPath, false) + ".UnInstall.Log";
                uninstallationLogFile = FileUtil.JoinPath(uninstallationLogDirectory, uninstallationLogName);

                FileUtil.DeleteFile(uninstallationLogFile);

                // Setup the installtion
                using (TransactedInstaller installer = new TransactedInstaller())
                {
                    installer.Context = new InstallContext(uninstallationLogFile, (string[])arguments.ToArray(typeof(string)));
                    installer.Installers.Add(new ServiceInstaller());

                    // Start the installation
                    installer.Uninstall(null);
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (log != null && FileUtil.FileExist(uninstallationLogFile))
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(uninstallationLogFile, true))
                        {
                            log.WriteLine(reader.ReadToEnd());
                        }
                    }
                    catch
                    {
                        // Ignore any exceptions
                    }
                }
            }
        }

        /// <summary>
        /// The process installer and the service installer must sit in the same Installers
        /// collection, because a ServiceInstaller finds its account settings through a sibling
        /// ServiceProcessInstaller. Leaving Username and Password null makes the account come from
        /// the context parameters.
        /// </summary>
        private void InitializeComponent()
        {
            this.FusionServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.FusionServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // FusionServiceProcessInstaller
            // 
            this.FusionServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.User;
            this.FusionServiceProcessInstaller.Password = null;
            this.FusionServiceProcessInstaller.Username = null;
            // 
            // FusionServiceInstaller
            // 
            this.FusionServiceInstaller.Description = "Application Server for Galbemex Evvilix";
            this.FusionServiceInstaller.ServiceName = "Evvilix Fusion Service";
            this.FusionServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ServiceInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.FusionServiceProcessInstaller,
            this.FusionServiceInstaller});
        }
    }
}
