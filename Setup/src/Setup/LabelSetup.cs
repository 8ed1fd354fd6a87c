/*
 * Fixed facts of this label. BackofficeLink is a setting: the application's config file gives it
 * (appSettings key "BackofficeLink"), and a caller may set it.
 */
using System.Configuration;
using Microsoft.Win32;

namespace Setup
{
    public static class LabelSetup
    {
        public const string LabelNameNoSpace = "Security";
        public const string DefaultCultureInfo = "en-US";

        private static string backofficeLink = ConfigurationManager.AppSettings["BackofficeLink"];

        public static string BackofficeLink
        {
            get { return backofficeLink; }
            set { backofficeLink = value; }
        }

        /// <summary>
        /// The installer's Custom1 value under HKCU\Software\LabelNameNoSpace, or null when there is
        /// none or it is not a number.
        /// </summary>
        public static int? GetCustom1Key()
        {
            int i;
            var value = Registry.GetValue(@"HKEY_CURRENT_USER\Software\" + LabelNameNoSpace, "Custom1", null);
            return value != null && int.TryParse(value.ToString(), out i) ? i : (int?)null;
        }
    }
}
