/*
 * Aims RegistryScanner at WordPad's recent-file list and names the file its records are serialized
 * to. Scanning, counting and deleting the key's values are left to the base class.
 */
using System.Collections.Generic;
using Alvolia.Properties;
using Setup;

namespace Alvolia
{
    /// <summary>
    /// Clears WordPad's list of recently opened files.
    /// </summary>
    public class WordpadRecentScanner : RegistryScanner
    {
        public WordpadRecentScanner()
        {
            // A relative path; the tests seed it under HKEY_CURRENT_USER.
            Keys = new List<string>
            {
                "Software\\Microsoft\\Windows\\CurrentVersion\\Applets\\Wordpad\\Recent File List"
            };
        }

        public static string GetSerializeName
        {
            get { return Scanner.SerializeName(Helper.DocumentsFolder, Resources.WordpadRecent); }
        }

        public override string SerializeFileName
        {
            get { return GetSerializeName; }
        }

        public override string ToString()
        {
            return "WordPad Recent Files";
        }
    }
}
