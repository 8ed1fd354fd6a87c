/*
 * Sets the registry scanner base to a single key, the path of Paint's recent file list, and names
 * the file it saves in the documents folder.
 */
using System.Collections.Generic;
using Alvolia.Properties;
using Setup;

namespace Alvolia
{
    /// <summary>
    /// Clears Paint's list of recently opened files.
    /// </summary>
    public class PaintRecentScanner : RegistryScanner
    {
        public PaintRecentScanner()
        {
            Keys = new List<string>
            {
                "Software\\Microsoft\\Windows\\CurrentVersion\\Applets\\Paint\\Recent File List"
            };
        }

        /// <summary>
        /// Static, so the save name can be had without an instance. The SerializeFileName override
        /// returns this same value.
        /// </summary>
        public static string GetSerializeName
        {
            get { return Scanner.SerializeName(Helper.DocumentsFolder, Resources.PaintRecent); }
        }

        public override string SerializeFileName
        {
            get { return GetSerializeName; }
        }

        public override string ToString()
        {
            return "Paint Recent Files";
        }
    }
}
