/*
 * Process-wide static storage for hardware strings, an update server URL and two status flags,
 * shared by every part of the setup that reads or writes it. No locking is used, so writes from
 * different threads are not ordered. Until something assigns them, the strings are null and the
 * flags are false.
 */
namespace Setup
{
    public static class Global
    {
        private static string cpu;
        private static string bios;
        private static string board;
        private static string disk;
        private static string updateServerUrl;
        private static bool isRegistrationCheckedOnline;
        private static bool isLabelConfigSaved;

        public static string Cpu
        {
            get { return cpu; }
            set { cpu = value; }
        }

        public static string Bios
        {
            get { return bios; }
            set { bios = value; }
        }

        public static string Board
        {
            get { return board; }
            set { board = value; }
        }

        public static string Disk
        {
            get { return disk; }
            set { disk = value; }
        }

        public static string UpdateServerUrl
        {
            get { return updateServerUrl; }
            set { updateServerUrl = value; }
        }

        public static bool IsRegistrationCheckedOnline
        {
            get { return isRegistrationCheckedOnline; }
            set { isRegistrationCheckedOnline = value; }
        }

        public static bool IsLabelConfigSaved
        {
            get { return isLabelConfigSaved; }
            set { isLabelConfigSaved = value; }
        }
    }
}
