/*
 * Enumerations used by the installer; the service values equal the Win32 service manager
 * constants, so ExtendedServiceController can cast raw framework and ADSI numbers straight into
 * them.
 */
namespace Evvilix.Installation
{
    public enum InstallState
    {
        InProgress = 0,
        FinishedOk = 1,
        FinishedError = 2
    }

    public enum ServiceStartType
    {
        Auto = 0x00000002,
        Boot = 0x00000000,
        Demand = 0x00000003,
        Disabled = 0x00000004,
        System = 0x00000001
    }

    public enum ServiceErrorControl
    {
        Ignore = 0x00000000,
        Normal = 0x00000001,
        Severe = 0x00000002,
        Critical = 0x00000003
    }

    /// <summary>
    /// The status of the service.
    /// </summary>
    public enum ServiceStatus
    {
        /// <summary>
        /// Same numbers as ServiceControllerStatus, for example Running is 4 in both, which keeps
        /// the direct cast in ExtendedServiceController.Status valid.
        /// </summary>
        Stopped = 0x00000001,
        StopPending = 0x00000003,
        StartPending = 0x00000002,
        Running = 0x00000004,
        ContinuePending = 0x00000005,
        PausePending = 0x00000006,
        Paused = 0x00000007
    }

    public enum ServiceType
    {
        KernelDriver = 0x00000001,
        FileSystemDriver = 0x00000002,
        OwnProcess = 0x00000010,
        ShareProcess = 0x00000020
    }

    public enum ControlState
    {
        None,
        Active,
        Inactive,
        Refresh
    }

    public enum ActionType
    {
        /// <summary>
        /// FindByPath treats None as matching every action type, while FindByAction matches it
        /// literally.
        /// </summary>
        None,
        DeleteFile,
        DeleteFolder
    }
}
