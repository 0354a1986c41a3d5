namespace Evvilix.Sys.Lib.Security
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Win32 logon types (LOGON32_LOGON_*).
    /// </summary>
    public enum SecurityLogonType
    {
        Batch = 4
    }

    /// <summary>
    /// Win32 logon providers (LOGON32_PROVIDER_*).
    /// </summary>
    public enum SecurityLogonProvider
    {
        Default = 0
    }

    public static class Common
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// True when the account can log on with the password and logon type; the token is closed
        /// at once.
        /// </summary>
        public static bool VerifyLogon(string userName, string domain, string password, SecurityLogonType logonType, SecurityLogonProvider logonProvider)
        {
            IntPtr token;
            if (!LogonUser(userName, domain, password, (int)logonType, (int)logonProvider, out token))
                return false;

            CloseHandle(token);
            return true;
        }
    }
}
