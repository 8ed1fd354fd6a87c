using System.Collections.Generic;
using Alvolia.Properties;
using Setup;

namespace Alvolia
{
    /// <summary>
    /// Clears Explorer's recent documents. MRUListEx holds the ordering, not an entry, so it is left
    /// out of the count.
    /// </summary>
    public class RecentDocsScanner : RegistryScanner
    {
        public RecentDocsScanner()
        {
            Keys = new List<string>
            {
                "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\RecentDocs"
            };
            ExcludedList.Add("MRUListEx");
        }

        public static string GetSerializeName
        {
            get { return Scanner.SerializeName(Helper.DocumentsFolder, Resources.PathRecentDocs); }
        }

        public override string SerializeFileName
        {
            get { return GetSerializeName; }
        }

        public override string ToString()
        {
            return "Recent Documents";
        }
    }
}
