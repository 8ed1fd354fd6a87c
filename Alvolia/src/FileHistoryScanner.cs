using System.Collections.Generic;
using Alvolia.Properties;
using Setup;

namespace Alvolia
{
    /// <summary>
    /// Clears the history of the Open and Save dialogs: the files picked and the folders last visited.
    /// MRUListEx holds the ordering, not an entry, so it is left out of the count.
    /// </summary>
    public class FileHistoryScanner : RegistryScanner
    {
        public FileHistoryScanner()
        {
            Keys = new List<string>
            {
                "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ComDlg32\\OpenSavePidlMRU\\*",
                "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ComDlg32\\LastVisitedPidlMRU"
            };
            ExcludedList.Add("MRUListEx");
        }

        public static string GetSerializeName
        {
            get { return Scanner.SerializeName(Helper.DocumentsFolder, Resources.FileHistory); }
        }

        public override string SerializeFileName
        {
            get { return GetSerializeName; }
        }

        public override string ToString()
        {
            return "Open and Save Dialog History";
        }
    }
}
