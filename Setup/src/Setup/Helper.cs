/*
 * Shared helpers of the setup: culture, version, the command line's query string, the saved
 * back-office config and the data folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Util;

namespace Setup
{
    public static class Helper
    {
        public const string NoInfo = "N/A";

        public static string VersionString
        {
            get { return typeof(Helper).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// The data folder under My Documents, made when missing.
        /// </summary>
        public static string DocumentsFolder
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), LabelSetup.LabelNameNoSpace);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static string ConfigFile
        {
            get { return Path.Combine(DocumentsFolder, "LabelConfig.xml"); }
        }

        /// <summary>
        /// The UI culture's name, or null for the invariant culture.
        /// </summary>
        public static string MyCultureInfo()
        {
            var name = CultureInfo.CurrentUICulture.Name;
            return string.IsNullOrEmpty(name) ? null : name;
        }

        /// <summary>
        /// The "/v=" query string of this process's own arguments, or null.
        /// </summary>
        public static string ReadCommandLineArguments()
        {
            return new CommandArguments(Environment.GetCommandLineArgs()).Vars;
        }

        /// <summary>
        /// Replaces config with the saved one, if any; otherwise config stays as it is.
        /// </summary>
        public static void ReadConfigParams(ref LabelConfig config)
        {
            try
            {
                if (!File.Exists(ConfigFile)) return;
                using (var stream = File.OpenRead(ConfigFile))
                {
                    config = (LabelConfig)new XmlSerializer(typeof(LabelConfig)).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Helper.ReadConfigParams", ex.Message);
            }
        }

        public static void SaveConfigParams(LabelConfig config)
        {
            try
            {
                using (var stream = File.Create(ConfigFile))
                {
                    new XmlSerializer(typeof(LabelConfig)).Serialize(stream, config);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Helper.SaveConfigParams", ex.Message);
            }
        }

        public static void WriteLog(string text)
        {
            Logger.Write(text, true);
        }
    }
}
