using System;
using System.Diagnostics;
using System.Collections;
using System.IO;
using System.DirectoryServices;
using System.Net;
using System.Net.Mail;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Serialization;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Security;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.Installation
{
	public class FusionInstaller:IDisposable
	{
		private const string FUSION_BACKUP_FOLDER = "$Installer.Backup$";
		private const string FUSION_INSTALLER_DATA = "Evvilix.Fusion.Install.Data";
		private const string FUSION_LOG_FOLDER = "Log";
		private const string FUSION_MESSAGING_FOLDER = "Evvilix.Messaging";
		private const string FUSION_SERVICE_ASSEMBLY = "Evvilix.Fusion.Service.exe";
		private const string FUSION_SERVICE_NAME = "Evvilix Fusion Service";
		private const double PROGRESS_MAX_VALUE = 100;
		private const double PROGRESS_MIN_VALUE = 0;

		#region Class members
		// Class members
		private readonly ArrayList		_AvailableDomains;
		private readonly MemoryWriter	_LogWriter;
		private	ArrayList				_arrEntryList;
		private	double					_dInstallProgress = 0;
		private	bool					_disposed;
		private ExtendedServiceController	_ServiceController;

		private	string					_strDestFolder;
		private	string					_strInstallStatus;
		private	string					_strServiceUserAccount;
		private	string					_strServiceUserDomain;
		private	string					_strServiceUserPassword;
		private InstallerActions		_UnInstallActions;

		#endregion

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
		}

		public event InstallerStatusEventHandler StatusChanged;

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					Utilities.DisposeObject(_ServiceController);
				}
			}
			_disposed=true;
		}

		~FusionInstaller()
		{
			// The finalizer passes false, so the service controller is released only through
			// Dispose.
			Dispose(false);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Constructor

		public FusionInstaller()
		{
			// Messages are kept in memory and written out only through DumpLog.
			_LogWriter = new MemoryWriter(4096000);
			_UnInstallActions = new InstallerActions();
			_AvailableDomains = new ArrayList();

			SmtpServer = "localhost";
			SmtpPort = 25;
			SourceFolder = Path.Combine(Directory.GetCurrentDirectory(), "Source");
		}

		#endregion

		#region Public properties
		
		public string	SourceFolder { get; set; }
		public string	SmtpServer { get; set; }
		public string	SmtpUserName { get; set; }
		public string	SmtpPassword { get; set; }
		public int		SmtpPort { get; set; }
		public bool?	SmtpEnableSsl { get; set; }

		public string DestFolder
		{
			get { return _strDestFolder; }
			set 
			{
				// The value is trimmed, and null or blank falls back to the default install
				// folder.
				if (value != null)
					_strDestFolder = value.Trim();
				else
					_strDestFolder = string.Empty;

				if (_strDestFolder.Length==0)
					// Use the default destination folder under Program Files
					_strDestFolder = FileUtil.JoinPath( Environment.GetEnvironmentVariable("programfiles"), @"Example Vendor\Evvilix\Application Server");
			}
		}

		public string UserDomain
		{
			get { return _strServiceUserDomain; }
			set { _strServiceUserDomain=value; }
		}

		public string UserAcount
		{
			get { return _strServiceUserAccount; }
			set { _strServiceUserAccount=value; }
		}

		[XmlIgnore()]
		public string UserPassword
		{
			get { return _strServiceUserPassword;}
			set { _strServiceUserPassword=value; }
		}

		[XmlIgnore()]
		public int InstallProgress
		{
			// Rounded to the nearest whole number for display.
			get { return Convert.ToInt32(_dInstallProgress); }
		}

		[XmlIgnore()]
		public string InstallStatus
		{
			get { return _strInstallStatus; }
		}

        [XmlIgnore()]
		public FileVersionInfo SourceVersion
		{
			get
			{
				return _GetVersion(FileUtil.JoinPath(SourceFolder,FUSION_SERVICE_ASSEMBLY) );
			}
		}

		[XmlIgnore()]
		public FileVersionInfo InstalledVersion
		{
			get
			{
				return _GetVersion( FileUtil.JoinPath(DestFolder,FUSION_SERVICE_ASSEMBLY) );
			}
		}

		[XmlIgnore()]
		public ExtendedServiceController ServiceController
		{
			get
			{
				// Check for the service state
				if (_ServiceController==null)
				{
					try
					{
						// Get the reference
						_ServiceController = new ExtendedServiceController(FUSION_SERVICE_NAME);
					}
					catch
					{
						_ServiceController=null;
					}
				}
				return _ServiceController;
			}
		}

		[XmlArray(ElementName="UninstallActions")]
		[XmlArrayItem(typeof(Action),ElementName="Action")]
		public InstallerActions UninstallActions
		{
			get { return _UnInstallActions; }
			set 
			{ 
				// Setting null empties the current list instead of storing null, so the property
				// never returns null.
				if (value==null)
					_UnInstallActions.Clear();
				else
					_UnInstallActions = value; 
			}
		}
		
		#endregion

		#region Informational properties

		[XmlIgnore]
		public ICollection AvailableDomains
		{
			// A copy of the list is returned, so callers cannot change the stored domains.
			get { return _AvailableDomains.ToArray(typeof(string) ); }
		}
		#endregion

		#region public methods

		public bool Uninstall()
		{
			LogMessage("Uninstall process started at {0}",DateTime.Now);

			// Check for the service state
			if (this.ServiceController != null && this.ServiceController.Status != ServiceStatus.Stopped)
			{
				_SetStatus("Attempting to stop the application server...",PROGRESS_MIN_VALUE);

				// The service is running, attempt to stop it
				// It should be stopped before the uninstall phase
				try
				{
					// Stop it
					this.ServiceController.Stop();

					// Wait for the service's status to change
					if (!this._WaitForServiceStatus(ServiceStatus.Stopped,20000) )
					{
						// Log the message
						LogMessage("Unable to stop the service in the specified interval (20s)");

						return false;
					}
				}
				catch (Exception e)
				{
					LogMessage("Unable to stop the service." + e.Message);
					return false;
				}
			}
			
			string strAssemblyFileName = FileUtil.JoinPath(_strDestFolder,FUSION_SERVICE_ASSEMBLY);

			// Perform the delete duties
			// 1 - Remove service from SCM
			// Service has to be stopped before this task can be done

			_SetStatus("Uninstall the service",10);
			// The pause gives the stopped service time to release its process before it is removed
			// from the service manager.
			Thread.Sleep(1500);
			ServiceInstaller.UnInstall(strAssemblyFileName,_LogWriter);
			DateTime RemoveTimeout = DateTime.Now.AddSeconds(10);

			// Let the utility some time to remove the file
			while (RemoveTimeout > DateTime.Now)
			{
				try
				{
					File.Delete(strAssemblyFileName);
				}
				catch
				{
					// Wait and try again
					Thread.Sleep(1000);
					_SetStatus(++_dInstallProgress);
					continue;
				}
				break;
			}
			Thread.Sleep(500);

			// Add extra uninstall step
			// Delete console log
			UninstallActions.Add(new Action(ActionType.DeleteFile,FileUtil.JoinPath(DestFolder,"Console.txt")) );
			// Delete install log
			UninstallActions.Add(new Action(ActionType.DeleteFile,FileUtil.JoinPath(DestFolder,"Evvilix.Fusion.Service.Install.Log")) );
			// Delete the internal installer data file
			UninstallActions.Add(new Action(ActionType.DeleteFile,FileUtil.JoinPath(DestFolder,FUSION_INSTALLER_DATA)) );
			// Delete the Messaging folder
			UninstallActions.Add(new Action(ActionType.DeleteFolder, FileUtil.JoinPath(DestFolder,FUSION_MESSAGING_FOLDER), true ) );
			// Delete the Log folder
			UninstallActions.Add(new Action(ActionType.DeleteFolder, FileUtil.JoinPath(DestFolder,FUSION_LOG_FOLDER), true ) );
			// Backup folder
			UninstallActions.Add(new Action(ActionType.DeleteFolder, FileUtil.JoinPath(DestFolder,FUSION_BACKUP_FOLDER), true ) );

			// The actions added above are run together with those from the install, so the data
			// file, the logs and the backup folder are removed at the same time.
			bool bRetVal = _PerformDeleteActions(90);
			_SetStatus("Completed.",PROGRESS_MAX_VALUE);
			UninstallActions.Clear();

			return bRetVal;

		}

		public void Install()
		{
			DateTime StartTime = DateTime.Now;
			LogMessage("Install process started at {0}", StartTime);
			
			// Copy operation
			_SetStatus("Validating install order\nCreating file list",PROGRESS_MIN_VALUE);
			ArrayList arrEntryList = _BuildInstallList(new DirectoryInfo(SourceFolder),20,true);

			// For debug purposes only
			LogMessage("Entries to be copied:");
			foreach (object olEntry in arrEntryList)
			{
				if (olEntry is DirectoryInfo)
					LogMessage(((DirectoryInfo)olEntry).FullName);
			}

			try
			{

				// Clear the current uninstall actions
				UninstallActions.Clear();

				_SetStatus("Copying files",PROGRESS_MIN_VALUE);
				if (!this._DoInstall(arrEntryList,85))
					throw new ApplicationException("Copying the files failed.");

				_SetStatus("Install the service\nEvvilix Fusion Service",90);
				// An existing service is only set to start automatically; its account and path are
				// not changed.
				if (ServiceController != null)
					ServiceController.StartType = ServiceStartType.Auto;
				else
				{
					string strAssemblyFileName = FileUtil.JoinPath(DestFolder,FUSION_SERVICE_ASSEMBLY);
					// The account is passed as domain\account, so both parts must be set before
					// installing a new service.
					bool bInstallSuccess = ServiceInstaller.Install(strAssemblyFileName,_strServiceUserDomain+@"\"+_strServiceUserAccount,_strServiceUserPassword,_LogWriter);
					if (!bInstallSuccess)
						throw new ApplicationException("Service installation failed.");
				}

				// Save the mail server configuration
				_SetStatus("Saving SMTP configuration",95);
				ConfigFile<FusionConfiguration> oConfigFile = new ConfigFile<FusionConfiguration>(FileUtil.JoinPath(DestFolder,@"Config\FusionServer.config") );
				FusionConfiguration oFusionConfiguration = oConfigFile.LoadConfiguration() ?? new FusionConfiguration();

				oFusionConfiguration.MailServer = SmtpServer;
				oFusionConfiguration.MailServerPort = SmtpPort;
				oFusionConfiguration.MailServerUserName = SmtpUserName;
				oFusionConfiguration.MailServerUserPassword = SmtpPassword;
				oFusionConfiguration.MailServerEnableSsl = SmtpEnableSsl;
				
				oConfigFile.SaveConfiguration(oFusionConfiguration);

				// Re-start the service
				_SetStatus("Starting the service...\nEvvilix Fusion Service",PROGRESS_MIN_VALUE);
				ServiceController.Start();
				// After a start, Application log entries from the service's source are checked,
				// and any error dated since the install began counts as a failed start.
				if (this._WaitForServiceStatus(ServiceStatus.Running,20000) )
				{
					_SetStatus("Service started. Checking status...",90);
					// Check for out start reported error on event log
					string strSource = FileUtil.GetFileName(FUSION_SERVICE_ASSEMBLY,false);
					using (EventLog oEventLog = new EventLog("Application"))
						foreach (EventLogEntry olEntry in oEventLog.Entries)
						{
							// Check the source for the event entries
							if (olEntry.Source == strSource)
								if (olEntry.TimeGenerated >= StartTime)
									// Look for error entries
									if (olEntry.EntryType == EventLogEntryType.Error)
									{
										LogMessage("The service has generated the following error during the startup phase.\n"+olEntry.Message);
										throw new ApplicationException("The service has generated one or more error during the startup phase.\nPlease check Windows Event Log for details.");
									}
						}
				}
				else
				{
					// Log the message
					LogMessage("The timeout interval of 20 seconds has elapsed and the service didn't start");
					throw new ApplicationException("The service did not start. Timeout.");
				}
				_SetStatus("Completed.",PROGRESS_MAX_VALUE);
			}
			finally
			{
				// Save the uninstall instructions
				_SaveUninstallActions();
			}

		}

		public void Upgrade()
		{
			DateTime StartTime = DateTime.Now;
			LogMessage("Upgrade process started at {0}", StartTime);

			// Reset the progress bar
			_SetStatus(PROGRESS_MIN_VALUE);

			#region 1 - check service state
			// Check for the service state
			if (this.ServiceController.Status != ServiceStatus.Stopped)
			{
				_SetStatus("Attempting to stop the application server...",PROGRESS_MIN_VALUE);

				// The service is running, attempt to stop it
				// It should be stopped before the uninstall phase
				try
				{
					// Stop it
					this.ServiceController.Stop();
				}
				catch (Exception e)
				{
					// Log the message
					LogMessage("Unable to stop the service. ADSI ? "+e.Message);
					throw new ApplicationException("The installer was unable to stop the service. Active Directory.",e);
				}

				// Wait for the service's status to change
				if (!this._WaitForServiceStatus(ServiceStatus.Stopped,20000) )
				{
					// Log the message
					LogMessage("Unable to stop the service in the specified interval (20s)");
					throw new ApplicationException("The installer was unable to stop the service. Timeout.");
				}
			}
			#endregion

			#region 2 - backup phase
			// This moves the old top-level files and folders into the backup folder, not copies
			// them; the list returned is what a rollback moves back.
			ArrayList arrRollbackList = _DoBackup(15);
			// Clear the current uninstall actions
			UninstallActions.Clear();
			#endregion

			#region 3 - build and copy

			_SetStatus("Backup completed, starting installation...");
			Thread.Sleep(3000);

			DirectoryInfo diSource = new DirectoryInfo(SourceFolder);

			// Copy operation
			ArrayList arrEntryList = this._BuildInstallList(diSource,20,true);

			bool bRetVal = false;
			if (this._DoInstall(arrEntryList,90))
			{
				bRetVal = true;
			}
			if (bRetVal)
			{
				// Save the new uninstall actions
				this._SaveUninstallActions();

				// Save the mail server configuration
				_SetStatus("Saving SMTP configuration...",95);

				string strBackupFolder = FileUtil.JoinPath(DestFolder,FUSION_BACKUP_FOLDER);

				// Recover mail configuration
				File.Copy(FileUtil.JoinPath(strBackupFolder,@"\Config\FusionUsers.config"),			FileUtil.JoinPath(DestFolder,@"Config\FusionUsers.config"),true);
				File.Copy(FileUtil.JoinPath(strBackupFolder,@"\Config\FusionServer.config"),		FileUtil.JoinPath(DestFolder,@"Config\FusionServer.config"),true);

				ConfigFile<FusionConfiguration> oConfigFile = new ConfigFile<FusionConfiguration>(FileUtil.JoinPath(DestFolder,@"\Config\FusionServer.config") );
				FusionConfiguration oFusionConfiguration = oConfigFile.LoadConfiguration() ?? new FusionConfiguration();
				
				oFusionConfiguration.MailServer = SmtpServer;
				oFusionConfiguration.MailServerPort = SmtpPort;
				oFusionConfiguration.MailServerUserName = SmtpUserName;
				oFusionConfiguration.MailServerUserPassword = SmtpPassword;
				oFusionConfiguration.MailServerEnableSsl = SmtpEnableSsl;
				oConfigFile.SaveConfiguration(oFusionConfiguration);
			}
			else
			{
				// There was an error while copying/building, perform rollback
				_SetStatus("Upgrade process failed. Preforming rollback...");
				Thread.Sleep(3000);

				// delete the files that were copied, except the backup folder
				_PerformDeleteActions(30);

				// Restore configuration and backup current files
				_DoRollback(arrRollbackList,PROGRESS_MIN_VALUE);
				throw new ApplicationException("Upgrade failed. Rollback preformed.");

			}
			#endregion

			#region 4 - re-start service
			// Re-start the service
			_SetStatus("Starting the service...",PROGRESS_MIN_VALUE);
			ServiceController.Start();
			if (this._WaitForServiceStatus(ServiceStatus.Running,20000) )
			{
				_SetStatus("Service started. Checking status...",90);

				// Check for out start reported error on event log
				string strSource = FileUtil.GetFileName(FUSION_SERVICE_ASSEMBLY,false);
				using (EventLog oEventLog = new EventLog("Application"))
					foreach (EventLogEntry olEntry in oEventLog.Entries)
					{
						// Check the source for the event entries
						if (olEntry.Source == strSource)
							if (olEntry.TimeGenerated >= StartTime)
								// Look for error entries
								if (olEntry.EntryType == EventLogEntryType.Error)
								{
									LogMessage("The service has generated the following error during the startup phase.\n"+olEntry.Message);
									throw new ApplicationException("The service has generated one or more error during the startup phase.\nPlease check Windows Event Log for details.");
								}
					}
			}
			else
			{
				// Log the message
				LogMessage("The timeout interval of 20 seconds has elapsed and the service didn't start");
				throw new ApplicationException("The service did not start. Timeout.");
			}

			#endregion

		}
		
		public bool Prerequisites()
		{
			// Setting null falls back to the default folder under Program Files, which is replaced
			// by the service's folder when one is installed.
			DestFolder = null;
			// Service installation folder
			bool bHasOldVersion = false;

			_SetStatus("Gathering required information...",10);

			// Check for the service
			if (ExtendedServiceController.Exists(FUSION_SERVICE_NAME) )
			{
				// Show some required information
				if (FileUtil.FileExist(ServiceController.Path) )
				{
					DestFolder = FileUtil.GetDirectoryName(ServiceController.Path);
					bHasOldVersion = true;
				}
			}

			// Check .Net Framework version
			_SetStatus("Checking .NET Framework version...",50);
			Thread.Sleep(500);
			// All four parts must be at or below their limits at once, so any higher major version
			// passes.
			if ( (Environment.Version.Major <= 2) &&
				 (Environment.Version.Minor <= 0) &&
				 (Environment.Version.Build <= 50727) &&
				 (Environment.Version.Revision < 42) )
			{
				// Invalid .Net version
				string strMessage = "Invalid .NET Framework version.\r\nRequired version 1.1.4322.2032 (.NET v1.1 SP1) or higher";
				// Log the message
				LogMessage(strMessage);
				LogMessage("Current version {0}.{1}.{2}.{3}",Environment.Version.Major,Environment.Version.Minor,Environment.Version.Build,Environment.Version.Revision);
				throw new InvalidVersionException(strMessage);
			}

			if (bHasOldVersion)
			{
				// Load existing configuration
				_SetStatus("Loading action script...",90);

				// Load the Uninstall Action list
				FusionInstaller oUnInstall = this._LoadUninstallActions();
				// Only the uninstall actions are taken from the saved installer data; the other
				// saved properties are not used.
				if (oUnInstall != null)
					UninstallActions = oUnInstall.UninstallActions;

				_SetStatus("Loading fusion configuration...");
				// Load the Fusion Server configuration file
				ConfigFile<FusionConfiguration> oConfigFile = new ConfigFile<FusionConfiguration>(FileUtil.JoinPath(DestFolder,@"Config\FusionServer.config") );
				FusionConfiguration oFusionConfiguration = oConfigFile.LoadConfiguration();

				if (oFusionConfiguration != null)
				{
					SmtpServer = oFusionConfiguration.MailServer;
					// A configuration without a port falls back to 25, the port set by the
					// constructor.
					SmtpPort = oFusionConfiguration.MailServerPort ?? 25;
					SmtpEnableSsl = oFusionConfiguration.MailServerEnableSsl;
					SmtpUserName = oFusionConfiguration.MailServerUserName;
					SmtpPassword = oFusionConfiguration.MailServerUserPassword;
				}
			}
			_SetStatus(PROGRESS_MAX_VALUE);

			return bHasOldVersion;
		}

		public bool TestSmtp(string toEmail, string fromEmail, string userName, string password, bool enableSsl)
		{
			if (string.IsNullOrEmpty(SmtpServer))
				SmtpServer = "localhost";

			try
			{
				_SetStatus(string.Format("Connecting to {0} on port {1}...", SmtpServer, SmtpPort) );

				using (SmtpClient client = new SmtpClient(SmtpServer, SmtpPort))
				{
					// The SSL flag and credentials come from the arguments, not from SmtpEnableSsl
					// or the stored SMTP account.
					client.EnableSsl = enableSsl;

					if (!string.IsNullOrEmpty(userName))
						client.Credentials = new NetworkCredential(userName, password);

					client.DeliveryMethod = SmtpDeliveryMethod.Network;

					_SetStatus("Sending message...");
					// With no recipient, the test message is sent back to the sender address.
					if (string.IsNullOrEmpty(toEmail))
						toEmail = fromEmail;

					client.Send(fromEmail, toEmail, "Test Message from Evvilix Application Server Installer", "Hello world!");
				}

				_SetStatus("Success");
			}
			catch (Exception e)
			{
				LogMessage("SMTP test phase failed. {0}",e.Message);
				_SetStatus("Failure.\r\n"+e.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Waits the service to attain state.
		/// </summary>
		/// <param name="state">The state.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>True if the operation was successful</returns>
		private bool _WaitForServiceStatus(ServiceStatus state,int timeout)
		{
			// Calculate the step size
			double Step = PROGRESS_MAX_VALUE / ( timeout / 250d);
			
			// The deadline is checked before each sleep, so the wait can overrun the timeout by up
			// to one poll interval.
			DateTime waitUntil = (timeout==0 ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(timeout) );

			ServiceController.Refresh();
			while (ServiceController.Status != state)
			{
				if (waitUntil < DateTime.Now)
					return false;
				_SetStatus(this._dInstallProgress+Step);
				Thread.Sleep(250);
				ServiceController.Refresh();
			}
			// Reaching the state always fills the bar, whatever the progress was.
			this._dInstallProgress = PROGRESS_MAX_VALUE;

			return true;

		}

		/// <summary>
		/// Determines whether the specified admin credentials is valid.
		/// </summary>
		/// <returns>
		///	True if the specified credentials are valid
		/// </returns>
		public bool LogonUser()
		{
			try
			{
				// The logon check uses batch logon, the logon type used for the service account.
				return Common.VerifyLogon( _strServiceUserAccount,_strServiceUserDomain, _strServiceUserPassword,
				    SecurityLogonType.Batch, // the service is configured to used BATCH credentials
				    SecurityLogonProvider.Default );
			}
			catch (Exception e)
			{
				LogMessage("Error occurred in LogonUser: {0}",e.Message);
			}
			return false;
		}

		/// <summary>
		/// Determines whether the service user account exists.
		/// </summary>
		/// <returns>True if the account could be bound</returns>
		public bool UserValid()
		{
			string strPath = String.Format("WinNT://{0}/{1},user",this._strServiceUserDomain,this._strServiceUserAccount);
			using (DirectoryEntry deUser = new DirectoryEntry(strPath))
			{
				object obImpl = null;
				try
				{					
					// Reading NativeObject forces the WinNT path to bind, and the bind fails when
					// the account cannot be found.
					obImpl = deUser.NativeObject;
					return true;
				}
				catch (Exception oException)
				{
					LogMessage("Invalid user. "+oException.Message);
					return false;
				}
				finally
				{
					Utilities.DisposeObject(obImpl);
				}
			}
		}
		
		public void LogMessage(string message, params object[] args)
		{
			// Without arguments the message is not a format, so braces in it are kept as they are.
			if (args.Length == 0)
				this._LogWriter.WriteLine(message);
			else
				this._LogWriter.WriteLine(message ,args);
			
		}

		public bool DumpLog(string path)
		{
			try
			{
				using (StreamWriter stWrite = new StreamWriter(path,false) )
				{
					stWrite.Write(_LogWriter.ToString());
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		public string DumpLog()
		{
			return this._LogWriter.ToString();
		}

        #endregion

		#region protected members

		#region Variable methods

		private void _SetStatus(string status,double progress)
		{
			// A value above the maximum or below zero is not stored; the progress keeps its old
			// value instead of being set to the limit.
			if (progress>PROGRESS_MAX_VALUE)
				progress=PROGRESS_MAX_VALUE;
			else if (progress<PROGRESS_MIN_VALUE)
				progress=PROGRESS_MIN_VALUE;
			else
				this._dInstallProgress=progress;
			this._strInstallStatus = status;
			//Raise the event
			if (this.StatusChanged != null)
				this.StatusChanged(this,null);
		}

		private void _SetStatus(string status)
		{
			this._strInstallStatus = status;

			if (this.StatusChanged != null)
				this.StatusChanged(this,null);
		}

		private void _SetStatus(double progress)
		{
			if (progress>PROGRESS_MAX_VALUE)
				progress=PROGRESS_MAX_VALUE;
			else if (progress<PROGRESS_MIN_VALUE)
				progress=PROGRESS_MIN_VALUE;
			else
				this._dInstallProgress=progress;

			//Raise the event
			if (this.StatusChanged != null)
				this.StatusChanged(this,null);
		}

		private ArrayList _BuildInstallList(DirectoryInfo di,double progress,bool root)
		{
			double opProgress = 0;
			DirectoryInfo[] arrDI = di.GetDirectories();
			FileInfo[] arrFI = di.GetFiles();

			if (root)
			{
				_arrEntryList = new ArrayList();
				// Only the root call sets the step, and only the root's own files advance the
				// progress; entries found in subfolders are listed without moving the bar. A root
				// with no files and no folders divides by zero, which for doubles gives infinity
				// or NaN rather than an exception.
				opProgress = (progress-_dInstallProgress)/(arrDI.Length + arrFI.Length);
			}

			// The folder is listed before its files and subfolders, so on copy each directory is
			// created before anything is copied into it.
			_arrEntryList.Add(di);

			foreach (FileInfo oFI in arrFI)
			{
				if (root)
					this._SetStatus(_dInstallProgress+opProgress);
				_arrEntryList.Add(oFI);
			}

			foreach (DirectoryInfo subDI in arrDI)
				this._BuildInstallList(subDI,0,false);

			// Nested calls share the _arrEntryList field and return null; only the root call
			// returns the full list.
			return root? _arrEntryList:null;
		}

		/// <summary>
		/// Installs files and folders included in the installList. 
		/// </summary>
		/// <param name="installList">An <see cref="ArrayList"/> that contains <see cref="FileInfo"/> or <see cref="DirectoryInfo"/> to install.</param>
		/// <param name="progress">The target progress when process is done completed.</param>
		private bool _DoInstall(ArrayList installList,double progress)
		{
			// For debug purposes only
			LogMessage("Entries to be copied:");
			foreach (object olEntry in installList)
			{
				if (olEntry is DirectoryInfo)
					LogMessage(((DirectoryInfo)olEntry).FullName);
			}

			string strDest = null;
			string Filename = null;
			// Each entry gets an equal share of the distance to the target; for example from 20 to
			// 85 with 130 entries each step adds 0.5.
			double opProgress = (progress-_dInstallProgress)/installList.Count;

			foreach (object o in installList)
			{
				if (o is FileInfo)	
				{
					FileInfo oFileInfo = (FileInfo)o;
					try
					{
						// The entry's path relative to the source root is taken by length, so
						// every entry must lie under SourceFolder as built by _BuildInstallList.
						Filename = oFileInfo.FullName.Substring(SourceFolder.Length);
						strDest = FileUtil.JoinPath(DestFolder,Filename);
						
						// Register the action required to remove this file
						if ( this.UninstallActions.FindByPath(ActionType.DeleteFile,strDest) == null)
							this.UninstallActions.Insert(0, new Action(ActionType.DeleteFile,strDest));
						
						// Perform the actual copy task
						_SetStatus("Copy file\n"+strDest,_dInstallProgress+opProgress);
						oFileInfo.CopyTo(strDest,true);
						FileInfo oFile = new FileInfo(strDest);
						// Reset the file Attributes
						oFile.Attributes = FileAttributes.Normal;
					}
					catch (Exception e)
					{
						this.LogMessage("Cannot copy file {0} due to error: {1}", strDest, e.Message);
						return false;
					}
				}
				// Folders
				else if (o is DirectoryInfo)
				{
					DirectoryInfo oFolderInfo = (DirectoryInfo)o;
					try
					{
						Filename = oFolderInfo.FullName.Substring(SourceFolder.Length);
						strDest = FileUtil.JoinPath(DestFolder,Filename);
						// Register the action required to remove this folder
						if ( this.UninstallActions.FindByPath(ActionType.DeleteFolder,strDest) == null)
							this.UninstallActions.Insert(0,new Action(ActionType.DeleteFolder,strDest));
					
						// Perform the actual copy task
						_SetStatus("Create directory\n"+strDest,_dInstallProgress+opProgress);
						FileUtil.CreateDirectory(strDest);
					}
					catch (Exception e)
					{
						this.LogMessage("Cannot create folder {0} due to error: {1}", strDest, e.Message);
						return false;
					}
				}
			}
			return true;
		}

		private ArrayList _DoBackup(double progress)
		{
			ArrayList arrResult = new ArrayList();
			
			_SetStatus("Backing up previous installation");
			
			// Create the backup folder - will be used later on to recover older configurations
			string strBackupFolder = FileUtil.JoinPath(DestFolder,FUSION_BACKUP_FOLDER);
			DirectoryInfo oDirectoryInfo = new DirectoryInfo(strBackupFolder);
			try
			{
				// Check if backup dir already exist ( probably from a failed upgrade
				if (oDirectoryInfo.Exists)
				{
					_SetStatus("Removing previous backup folder", _dInstallProgress);
					// Remove all files and folders, first change te attributes
					oDirectoryInfo.Attributes = FileAttributes.Normal;
					oDirectoryInfo.Delete(true);
				}

				// Create the backup directory
				oDirectoryInfo.Create();
			}
			catch (Exception e)
			{
				// cannot create backup folder?, can't continue
				LogMessage("Failed to create the backup folder: {0} due to {1}", oDirectoryInfo, e.Message);
				throw new ApplicationException("Failed to create backup folder. "+e.Message);
			}
			
			if (UninstallActions != null)
			{
				// Add the installer file to the list
				this.UninstallActions.Add(new Action(ActionType.DeleteFile,FileUtil.JoinPath(DestFolder,FUSION_INSTALLER_DATA)) );

				// Backup existing files...
				double opProgress = (progress-_dInstallProgress)/UninstallActions.Count;
				string strFileName = null;
				string strSourcePath = null;
				string strBackupPath = null;

				foreach (Action oAction in UninstallActions)
				{
					try
					{
						// remove base folder name from path
						strFileName = oAction.Path.Substring(DestFolder.Length).TrimStart('\\');
						// Backup only files/folders located at the base directory dont get caught up in extra nested folders
						_SetStatus("Backing up files and folders...",_dInstallProgress+opProgress);
						
						// Filter out the files/folders below root
						if ( !String.IsNullOrEmpty(strFileName) && ( strFileName.IndexOf('\\') < 0 ) )
						{
							// Move file or folder to the backup location, this is faster than creating a new folder and move files explicitly
							// merge with base path
							strSourcePath = FileUtil.JoinPath(DestFolder,strFileName);
							// merge with Backup folder
							strBackupPath = FileUtil.JoinPath(strBackupFolder,strFileName);
							
							// Process action
							if (oAction.ActionType == ActionType.DeleteFile )
							{
								// Check for existing file
								if ( File.Exists(strSourcePath) && !File.Exists(strBackupPath) )
								{
									// For Debug purposes
									LogMessage(strBackupPath);
									
									// Move te file into the backup folder
									File.Move(strSourcePath, strBackupPath);
									// Keep track of the files so they can be moved back to base dir ( in case of upgrade fails )
									arrResult.Add( new FileInfo(strBackupPath) );
								}
							}
							// The uninstall info contains a folder to delete, check folders
							else if (oAction.ActionType == ActionType.DeleteFolder)
							{
								// Check if the folder exist at the origin (original location) and if they dont exist at the backup folder
								if ( Directory.Exists(strSourcePath) && !Directory.Exists(strBackupPath) )
								{
									// For debug purposes
									LogMessage(strBackupPath);

									// Move folder and contents into the backup folder
									Directory.Move(strSourcePath, strBackupPath);
									// Track last moved folders
									arrResult.Add( new DirectoryInfo(strBackupPath) );
								}
							}
						}
					}
					catch (Exception e)
					{
						// Can't perform backup on the file...
						LogMessage("Cannot backup file/folder {0} due to error: {1}", strSourcePath, e.Message);
					}
				}
			}

			// No more backups to be made...
			_SetStatus("Backup completed", progress);

			return arrResult;
		}

		private bool _DoRollback(ArrayList backupList, double progress)
		{
			string strTarget = null;
			string strFileName = null;
			// An empty backup list divides by zero, which for doubles gives infinity or NaN rather
			// than an exception; the loop then does nothing.
			double opProgress = (progress-_dInstallProgress) / backupList.Count;

			// Compose the path to the backup folder
			string strBackupFolder = FileUtil.JoinPath(DestFolder, FUSION_BACKUP_FOLDER);

			foreach (object o in backupList)
			{
				if (o is FileInfo)
				{
					FileInfo oFileInfo = (FileInfo)o;
					try
					{
						// Truncate the path using the length of the backup folder
						strFileName = oFileInfo.FullName.Substring(strBackupFolder.Length);
						// Rebuild the path using the base folder instead of the backup folder
						strTarget = FileUtil.JoinPath(DestFolder,strFileName);
						// Update the progress bar
						_SetStatus( _dInstallProgress + opProgress );
						// move the file into the base folder
						oFileInfo.MoveTo(strTarget);
					}
					catch (Exception e)
					{
						// Indicate the error on the log
						LogMessage("Cannot copy file {0} due to error: {1}", strTarget, e.Message);
						// The first failed move stops the rollback, and the remaining backed-up
						// entries stay in the backup folder.
						return false;
					}
				}
				else if (o is DirectoryInfo)
				{
					// this is the same operation as with FileInfo, just with folders
					DirectoryInfo oFolderInfo = (DirectoryInfo)o;
					try
					{
						// Truncate the path using the backup folder length
						strFileName = oFolderInfo.FullName.Substring(strBackupFolder.Length);
						// Rebuild the path using the base folder instead of the backup folder
						strTarget = FileUtil.JoinPath(DestFolder,strFileName);
						
						_SetStatus( _dInstallProgress+opProgress);
						
						// Delete the original folder if it exist ( the copy process wont override the folder it will fail and roleback won't work
						// this case happen with the Log folder. it need to be removed
						if (Directory.Exists(strTarget))
							Directory.Delete(strTarget, true);

						// Move back the folder into the base path
						oFolderInfo.MoveTo(strTarget);
					}
					catch (Exception e)
					{
						LogMessage("Cannot create folder {0} due to error: {1}", strTarget, e.Message);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Perform the delete actions.
		/// </summary>
		/// <param name="progress">The target progress value when the method finish is current progress + progress.</param>
		/// <returns></returns>
		private bool _PerformDeleteActions(double progress)
		{
			bool bSuccess = true;

			#region Delete the files
			Action[] arrActions = UninstallActions.FindByAction(ActionType.DeleteFile);
			if ( arrActions != null)
			{
				// Half of the remaining progress is shared over the file deletions, and the folder
				// pass computes its own share from the progress it starts at.
				double opProgress = (progress-_dInstallProgress)/2/arrActions.Length;

				foreach (Action oAction in arrActions)
				{
					FileInfo oFile = new FileInfo(oAction.Path);
					if (oFile.Exists)
					{
						try
						{
							_SetStatus("Removing file " + oFile.FullName,_dInstallProgress+opProgress);
							// Remove read-only, system and hidden attributes...
							oFile.Attributes = FileAttributes.Normal;
							// Delete the file...
							oFile.Delete();
						}
						catch (Exception e)
						{
							bSuccess = false;
							LogMessage("Cannot remove file {0} due to error: {1}", oFile.FullName, e.Message);
						}
					}
					// Remove the action from the list
					UninstallActions.Remove(oAction);
				}
			}
			#endregion

			#region Remove directories

			arrActions = UninstallActions.FindByAction(ActionType.DeleteFolder);
			if (arrActions != null)
			{
				double opProgress = (progress-_dInstallProgress)/arrActions.Length;

				foreach (Action oAction in arrActions)
				{
					LogMessage(oAction.Path);

					DirectoryInfo oDirectory = new DirectoryInfo(oAction.Path);
					// The folder actions include the folder for the source root itself, which maps
					// to DestFolder; that one is skipped so the install directory is never removed
					// here.
					if ( oDirectory.Exists && (oDirectory.FullName != DestFolder) )
					{
						try
						{
							_SetStatus("Removing folder " + oDirectory.FullName,_dInstallProgress+opProgress);

							// Remove the attributes, so it could be removed
							oDirectory.Attributes = FileAttributes.Normal;

							// Forced delete actions also remove nested subfolders
							oDirectory.Delete(oAction.Forced);
						}
						catch (Exception e)
						{
							bSuccess = false;
							LogMessage("Cannot remove folder {0} due to error: {1}", oDirectory.FullName, e.Message);
						}
					}
					UninstallActions.Remove(oAction);
				}
			}
			
			#endregion

			return bSuccess;
		}

		private void _SaveUninstallActions()
		{
			// The whole installer object is saved, but the properties marked XmlIgnore, such as
			// the password, are left out.
			string strUIAPath = FileUtil.JoinPath(DestFolder,FUSION_INSTALLER_DATA);
			ConfigFile<FusionInstaller> oConfigFile = new ConfigFile<FusionInstaller>(strUIAPath);
			oConfigFile.SaveConfiguration(this);
		}

		private FusionInstaller _LoadUninstallActions()
		{
			string strUIAPath = FileUtil.JoinPath(DestFolder,FUSION_INSTALLER_DATA);
			ConfigFile<FusionInstaller> oConfigFile = new ConfigFile<FusionInstaller>(strUIAPath);
			return oConfigFile.LoadConfiguration();
		}

		#endregion

		#region Utility methods

		private FileVersionInfo _GetVersion(string assemblyPath)
		{
			if (FileUtil.FileExist(assemblyPath))
			{
				try
				{
					return FileVersionInfo.GetVersionInfo(assemblyPath);
				}
				catch (Exception oException)
				{
					LogMessage("Invalid assembly file '{0}'. {1}",assemblyPath,oException.Message);
				}
			}
			return null;
		}
		#endregion

		#endregion
	}
}
