// Strongly typed access to Resources.resx: one property a string.
namespace Alvolia.Properties
{
    using System.Globalization;
    using System.Resources;

    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Alvolia.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string DefaultCategory { get { return ResourceManager.GetString("DefaultCategory", Culture); } }
        internal static string FileHistory { get { return ResourceManager.GetString("FileHistory", Culture); } }
        internal static string FormClipboard { get { return ResourceManager.GetString("FormClipboard", Culture); } }
        internal static string PaintRecent { get { return ResourceManager.GetString("PaintRecent", Culture); } }
        internal static string PathRecentDocs { get { return ResourceManager.GetString("PathRecentDocs", Culture); } }
        internal static string PathRun { get { return ResourceManager.GetString("PathRun", Culture); } }
        internal static string RecycleBin { get { return ResourceManager.GetString("RecycleBin", Culture); } }
        internal static string ShortcutCleaner { get { return ResourceManager.GetString("ShortcutCleaner", Culture); } }
        internal static string WindowsMedia { get { return ResourceManager.GetString("WindowsMedia", Culture); } }
        internal static string WindowsTemp { get { return ResourceManager.GetString("WindowsTemp", Culture); } }
        internal static string WordpadRecent { get { return ResourceManager.GetString("WordpadRecent", Culture); } }
        internal static string Skype { get { return ResourceManager.GetString("Skype", Culture); } }
        internal static string Trillian { get { return ResourceManager.GetString("Trillian", Culture); } }
        internal static string SkypeLocalFolder { get { return ResourceManager.GetString("SkypeLocalFolder", Culture); } }
        internal static string SkypeDBName { get { return ResourceManager.GetString("SkypeDBName", Culture); } }
        internal static string skype_LocalFolder { get { return ResourceManager.GetString("skype_LocalFolder", Culture); } }
        internal static string skype_ProfileFolder { get { return ResourceManager.GetString("skype_ProfileFolder", Culture); } }
        internal static string SkypeMainDBName { get { return ResourceManager.GetString("SkypeMainDBName", Culture); } }
        internal static string SkypeProfileDBName { get { return ResourceManager.GetString("SkypeProfileDBName", Culture); } }
        internal static string SkypeGetHistory { get { return ResourceManager.GetString("SkypeGetHistory", Culture); } }
        internal static string SkypeGetHistoryFirefox { get { return ResourceManager.GetString("SkypeGetHistoryFirefox", Culture); } }
        internal static string SkypeGetAccounts2 { get { return ResourceManager.GetString("SkypeGetAccounts2", Culture); } }
        internal static string SkypeClear { get { return ResourceManager.GetString("SkypeClear", Culture); } }
        internal static string SkypeClear2 { get { return ResourceManager.GetString("SkypeClear2", Culture); } }
        internal static string aNAME { get { return ResourceManager.GetString("aNAME", Culture); } }
        internal static string aAUTHOR { get { return ResourceManager.GetString("aAUTHOR", Culture); } }
        internal static string aTIMESTAMP { get { return ResourceManager.GetString("aTIMESTAMP", Culture); } }
        internal static string aFLAGS_BITMASK { get { return ResourceManager.GetString("aFLAGS_BITMASK", Culture); } }
        internal static string aBODY_XML { get { return ResourceManager.GetString("aBODY_XML", Culture); } }
        internal static string aBODY_TRUNCATED { get { return ResourceManager.GetString("aBODY_TRUNCATED", Culture); } }
        internal static string TrillianLocalFolder { get { return ResourceManager.GetString("TrillianLocalFolder", Culture); } }
        internal static string TrillianLogName { get { return ResourceManager.GetString("TrillianLogName", Culture); } }
        internal static string MediaPlayerRecentFileList { get { return ResourceManager.GetString("MediaPlayerRecentFileList", Culture); } }
        internal static string MediaPlayerRecentUrlList { get { return ResourceManager.GetString("MediaPlayerRecentUrlList", Culture); } }
        internal static string WindowsMediaScanner_ToString_WindowsMedia { get { return ResourceManager.GetString("WindowsMediaScanner_ToString_WindowsMedia", Culture); } }
        internal static string SkypeScanner_Analyse_Skype__0__records_found { get { return ResourceManager.GetString("SkypeScanner_Analyse_Skype__0__records_found", Culture); } }
        internal static string TrillianScanner_Analyse_Trillian__0__records_found { get { return ResourceManager.GetString("TrillianScanner_Analyse_Trillian__0__records_found", Culture); } }
    }
}
