using System;
using System.Collections.Generic;
using System.IO;
using Alvolia.Properties;
using Setup;
using Util;

namespace Alvolia
{
    /// <summary>
    /// Lists and deletes the files of the Windows temp folder, %windir%\Temp. Without a windir
    /// variable there is no such folder, and nothing is scanned.
    /// </summary>
    public class WindowsTempScanner : Scanner
    {
        public int No;
        private readonly List<LocalRecords> records = new List<LocalRecords>();

        public override bool Analyse()
        {
            base.Analyse();
            No = 0;
            records.Clear();
            var windir = Environment.GetEnvironmentVariable("windir");
            var folder = string.IsNullOrEmpty(windir) ? null : Path.Combine(windir, "Temp");
            if (folder == null || !Directory.Exists(folder)) return true;
            try
            {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    No++;
                    records.Add(new LocalRecords(ToString(), file));
                    if (!OnItemCollected(No)) return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Write("WindowsTempScanner.Analyse", ex.Message);
            }
            Helper.WriteLog(string.Format("{0}: {1}", this, No));
            return true;
        }

        /// <summary>
        /// Deletes the files that the scan listed and returns how many went; a file in use is
        /// logged and skipped.
        /// </summary>
        public override int Delete()
        {
            var num = FileOperation.DeleteFiles(records.ConvertAll(r => r.Value), "WindowsTempScanner.Delete");
            No = 0;
            records.Clear();
            return num;
        }

        public override int Count { get { return No; } }

        public static string GetSerializeName { get { return SerializeName(Helper.DocumentsFolder, Resources.WindowsTemp); } }
        public override string SerializeFileName { get { return GetSerializeName; } }
        public override List<LocalRecords> Rezultati { get { return records; } }

        public override void Clear()
        {
            base.Clear();
            No = 0;
        }

        public override string ToString()
        {
            return "Windows Temp Files";
        }
    }
}
