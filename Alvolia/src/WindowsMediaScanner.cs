/*
 * Supplies two Media Player recent-list keys from resources as the inherited Keys, and names its
 * serialized file and display text after the Windows Media resource.
 */
using System.Collections.Generic;
using Alvolia.Properties;
using Setup;

namespace Alvolia
{
    public class WindowsMediaScanner : RegistryScanner
    {
        public WindowsMediaScanner()
        {
            Keys = new List<string>() { Resources.MediaPlayerRecentFileList, Resources.MediaPlayerRecentUrlList };
        }

        public static string GetSerializeName
        {
            get { return Scanner.SerializeName(Helper.DocumentsFolder, Resources.WindowsMedia); }
        }

        public override string SerializeFileName
        {
            get { return GetSerializeName; }
        }

        public override string ToString()
        {
            return Resources.WindowsMediaScanner_ToString_WindowsMedia;
        }
    }
}
