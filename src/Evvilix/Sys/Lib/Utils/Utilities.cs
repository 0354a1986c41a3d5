namespace Evvilix.Sys.Lib.Utils
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Small helpers shared by the Evvilix programs.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Normalises a string before it is stored: surrounding white space is removed, and a null
        /// or blank value is stored as null.
        /// </summary>
        public static string SetString(string value)
        {
            if (value == null)
                return null;

            value = value.Trim();
            return value.Length == 0 ? null : value;
        }

        /// <summary>
        /// Disposes an IDisposable and releases a COM object; null and any other object are
        /// ignored.
        /// </summary>
        public static void DisposeObject(object value)
        {
            IDisposable disposable = value as IDisposable;
            if (disposable != null)
                disposable.Dispose();
            else if (value != null && Marshal.IsComObject(value))
                Marshal.ReleaseComObject(value);
        }
    }
}
