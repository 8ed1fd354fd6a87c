/*
 * Appends one time-stamped line a call to the log file. Logging never throws: a failed write is
 * dropped, so no caller has to guard it.
 */
using System;
using System.IO;
using Setup;

namespace Util
{
    public static class Logger
    {
        private static readonly object sync = new object();

        public static string LogFile
        {
            get { return Path.Combine(Path.GetTempPath(), LabelSetup.LabelNameNoSpace + ".log"); }
        }

        public static void Write(string category, string message)
        {
            Append(string.Format("{0}: {1}", category, message));
        }

        /// <summary>
        /// info marks a progress line; false marks a failure.
        /// </summary>
        public static void Write(string message, bool info)
        {
            Append(string.Format("{0} {1}", info ? "INFO" : "ERROR", message));
        }

        public static void Write(Exception ex)
        {
            Append(ex == null ? "null exception" : ex.ToString());
        }

        public static void Write(string source, int line, params string[] messages)
        {
            Append(string.Format("{0}({1}): {2}", source, line, string.Join(" ", messages ?? new string[0])));
        }

        private static void Append(string line)
        {
            try
            {
                lock (sync)
                {
                    File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, line, Environment.NewLine));
                }
            }
            catch
            {
            }
        }
    }
}
