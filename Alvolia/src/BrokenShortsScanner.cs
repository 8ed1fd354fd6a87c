using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvolia.Properties;
using Setup;
using Util;

namespace Alvolia
{
    /// <summary>
    /// Finds .lnk shortcuts on the desktop and in the start menu whose target no longer exists, and
    /// deletes them. The target is read from the shortcut's LinkInfo; a shortcut without one (a
    /// network or shell-only target) is never taken as broken.
    /// </summary>
    public class BrokenShortsScanner : Scanner
    {
        public int No;
        private readonly List<LocalRecords> records = new List<LocalRecords>();

        public override bool Analyse()
        {
            base.Analyse();
            No = 0;
            records.Clear();
            foreach (var folder in new[] { Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) })
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) continue;
                try
                {
                    foreach (var file in Directory.GetFiles(folder, "*.lnk", SearchOption.AllDirectories))
                    {
                        var target = GetLinkTarget(file);
                        if (target == null || File.Exists(target) || Directory.Exists(target)) continue;
                        No++;
                        records.Add(new LocalRecords(ToString(), file));
                        if (!OnItemCollected(No)) return false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write("BrokenShortsScanner.Analyse", ex.Message);
                }
            }
            Helper.WriteLog(string.Format("{0}: {1}", this, No));
            return true;
        }

        /// <summary>
        /// The local path in a shell link's LinkInfo (LocalBasePath and CommonPathSuffix, in their
        /// Unicode form where the LinkInfo header has one), or null where the file holds none.
        /// </summary>
        internal static string GetLinkTarget(string file)
        {
            try
            {
                var data = File.ReadAllBytes(file);
                if (data.Length < 0x4C || BitConverter.ToInt32(data, 0) != 0x4C) return null;
                var linkFlags = BitConverter.ToInt32(data, 0x14);
                var pos = 0x4C;
                // HasLinkTargetIDList: an IDList, behind its two-byte size, comes first.
                if ((linkFlags & 0x1) != 0) pos += 2 + BitConverter.ToUInt16(data, pos);
                // HasLinkInfo, then its VolumeIDAndLocalBasePath flag.
                if ((linkFlags & 0x2) == 0 || (BitConverter.ToInt32(data, pos + 8) & 0x1) == 0) return null;
                if (BitConverter.ToInt32(data, pos + 4) >= 0x24)
                {
                    return ReadString(data, pos + BitConverter.ToInt32(data, pos + 0x1C), Encoding.Unicode)
                        + ReadString(data, pos + BitConverter.ToInt32(data, pos + 0x20), Encoding.Unicode);
                }
                return ReadString(data, pos + BitConverter.ToInt32(data, pos + 0x10), Encoding.Default)
                    + ReadString(data, pos + BitConverter.ToInt32(data, pos + 0x18), Encoding.Default);
            }
            catch (Exception ex)
            {
                Logger.Write("BrokenShortsScanner.GetLinkTarget", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A NUL-terminated string at offset, one or two bytes a character.
        /// </summary>
        private static string ReadString(byte[] data, int offset, Encoding encoding)
        {
            var width = encoding == Encoding.Unicode ? 2 : 1;
            var end = offset;
            while (end + width <= data.Length && (data[end] != 0 || (width == 2 && data[end + 1] != 0))) end += width;
            return encoding.GetString(data, offset, end - offset);
        }

        /// <summary>
        /// Deletes the broken shortcuts that the scan listed and returns how many went.
        /// </summary>
        public override int Delete()
        {
            var num = FileOperation.DeleteFiles(records.ConvertAll(r => r.Value), "BrokenShortsScanner.Delete");
            No = 0;
            records.Clear();
            return num;
        }

        public override int Count { get { return No; } }

        public static string GetSerializeName { get { return SerializeName(Helper.DocumentsFolder, Resources.ShortcutCleaner); } }
        public override string SerializeFileName { get { return GetSerializeName; } }
        public override List<LocalRecords> Rezultati { get { return records; } }

        public override void Clear()
        {
            base.Clear();
            No = 0;
        }

        public override string ToString()
        {
            return "Broken Shortcuts";
        }
    }
}
