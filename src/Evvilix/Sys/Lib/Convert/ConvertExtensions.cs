namespace Evvilix.Sys.Lib.Convert
{
    using System.ComponentModel;
    using System.Globalization;

    public static class ConvertExtensions
    {
        /// <summary>
        /// The string parsed as T with the invariant culture, else the default value.
        /// </summary>
        public static T Convert<T>(this string value, T defaultValue)
        {
            if (value == null)
                return defaultValue;

            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value.Trim());
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
