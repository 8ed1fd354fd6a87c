/*
 * Holds a cached list of LocalRecords for each scanner kind in static fields and persists each
 * list to its own DES-encrypted, BinaryFormatter-serialized file in the documents folder. Save
 * skips any list that is still null, so LoadFromFile must run for a kind before Save will write
 * it. For any known kind, LoadFromFile replaces the list with a new one, left empty when no file
 * exists. Save copies a scanner's Rezultati into the matching field and calls SaveToFile, which
 * rewrites that file. Save, LoadFromFile and SaveToFile catch their errors and store them in
 * LastError instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Alvolia.Properties;
using Util;
using Util.CryptoTools;

namespace Alvolia
{
    public static class ViewRecords
    {
        /// <summary>
        /// Each list is null until LoadFromFile runs for its kind; being non-null is what lets Save
        /// persist it.
        /// </summary>
        public static List<LocalRecords> RecycleScannerList;
        public static List<LocalRecords> WindowsMediaScannerList;
        public static List<LocalRecords> WindowsTempScannerList;
        public static List<LocalRecords> WordpadRecentScannerList;
        public static List<LocalRecords> BrokenShortsScannerList;
        public static List<LocalRecords> ClipboardScannerList;
        public static List<LocalRecords> RunHistScannerList;
        public static List<LocalRecords> RecentDocsScannerList;
        public static List<LocalRecords> FileHistoryScannerList;
        public static List<LocalRecords> PaintRecentScannerList;

        /// <summary>
        /// Resolved once when the class is first used; a null value makes GetFileName return null,
        /// and then nothing is loaded or saved.
        /// </summary>
        private static readonly string documentsFolder = Setup.Helper.DocumentsFolder;

        /// <summary>
        /// Holds the most recent failure from Save, LoadFromFile or SaveToFile; successful calls
        /// never clear it.
        /// </summary>
        private static Exception lastError;
        public static Exception LastError
        {
            get { return lastError; }
        }

        /// <summary>
        /// Unknown has no file name, so loading or saving it does nothing.
        /// </summary>
        public enum ScannerType
        {
            RecycleScanner,
            WindowsMediaScanner,
            WindowsTempScanner,
            WordpadRecentScanner,
            BrokenShortsScanner,
            ClipboardScanner,
            RunHistScanner,
            RecentDocsScanner,
            FileHistoryScanner,
            PaintRecentScanner,
            Unknown
        }

        /// <summary>
        /// Returns false only when an exception escapes the per-scanner steps, for example while
        /// reading engine properties; SaveToFile handles its own errors, so check LastError as
        /// well.
        /// </summary>
        public static bool Save(Alvolia.PrivacyEngine engine)
        {
            try
            {

                // Both conditions are required: a list never loaded is skipped even if its scanner
                // has run, and a loaded list is skipped when the scanner's Scanned flag is false.
                if (RecycleScannerList != null && engine.RecycleScanner.Scanned)
                {
                    // The field is replaced by the scanner's list; if Rezultati is null the field
                    // becomes null, and Save skips this kind until it is loaded again.
                    RecycleScannerList = engine.RecycleScanner.Rezultati;
                    SaveToFile(ScannerType.RecycleScanner, RecycleScannerList);
                }

                if (WindowsMediaScannerList != null && engine.WindowsMediaScanner.Scanned)
                {
                    WindowsMediaScannerList = engine.WindowsMediaScanner.Rezultati;
                    SaveToFile(ScannerType.WindowsMediaScanner, WindowsMediaScannerList);
                }

                if (WindowsTempScannerList != null && engine.WindowsTempScanner.Scanned)
                {
                    WindowsTempScannerList = engine.WindowsTempScanner.Rezultati;
                    SaveToFile(ScannerType.WindowsTempScanner, WindowsTempScannerList);
                }

                if (WordpadRecentScannerList != null && engine.WordpadRecentScanner.Scanned)
                {
                    WordpadRecentScannerList = engine.WordpadRecentScanner.Rezultati;
                    SaveToFile(ScannerType.WordpadRecentScanner, WordpadRecentScannerList);
                }

                if (BrokenShortsScannerList != null && engine.BrokenShortsScanner.Scanned)
                {
                    BrokenShortsScannerList = engine.BrokenShortsScanner.Rezultati;
                    SaveToFile(ScannerType.BrokenShortsScanner, BrokenShortsScannerList);
                }

                if (ClipboardScannerList != null && engine.ClipboardScanner.Scanned)
                {
                    ClipboardScannerList = engine.ClipboardScanner.Rezultati;
                    SaveToFile(ScannerType.ClipboardScanner, ClipboardScannerList);
                }

                if (RunHistScannerList != null && engine.RunHistScanner.Scanned)
                {
                    RunHistScannerList = engine.RunHistScanner.Rezultati;
                    SaveToFile(ScannerType.RunHistScanner, RunHistScannerList);
                }

                if (RecentDocsScannerList != null && engine.RecentDocsScanner.Scanned)
                {
                    RecentDocsScannerList = engine.RecentDocsScanner.Rezultati;
                    SaveToFile(ScannerType.RecentDocsScanner, RecentDocsScannerList);
                }

                if (FileHistoryScannerList != null && engine.FileHistoryScanner.Scanned)
                {
                    FileHistoryScannerList = engine.FileHistoryScanner.Rezultati;
                    SaveToFile(ScannerType.FileHistoryScanner, FileHistoryScannerList);
                }

                if (PaintRecentScannerList != null && engine.PaintRecentScanner.Scanned)
                {
                    PaintRecentScannerList = engine.PaintRecentScanner.Rezultati;
                    SaveToFile(ScannerType.PaintRecentScanner, PaintRecentScannerList);
                }

                return true;
            }
            catch (Exception e)
            {
                lastError = e;
                return false;
            }

        }

        /// <summary>
        /// Rebuilds the cached list for one kind from its encrypted file; the list is emptied
        /// before reading, so the old contents never survive a load.
        /// </summary>
        public static void LoadFromFile(ScannerType type)
        {
            try
            {
                string filename = GetFileName(type);
                // Unknown, or a missing documents folder, returns before any list is touched.
                if (filename == null) return;

                // The same provider, key and IV are used by SaveToFile, which is what makes its
                // files readable here.
                DESCryptoServiceProvider desProvider = Crypto.DesCryptoServiceProvider;

                switch (type)
                {
                    case ScannerType.RecycleScanner:
                        RecycleScannerList = new List<LocalRecords>();
                        break;
                    case ScannerType.WindowsMediaScanner:
                        WindowsMediaScannerList = new List<LocalRecords>();
                        break;
                    case ScannerType.WindowsTempScanner:
                        WindowsTempScannerList = new List<LocalRecords>();
                        break;
                    case ScannerType.WordpadRecentScanner:
                        WordpadRecentScannerList = new List<LocalRecords>();
                        break;
                    case ScannerType.BrokenShortsScanner:
                        BrokenShortsScannerList = new List<LocalRecords>();
                        break;
                    case ScannerType.ClipboardScanner:
                        ClipboardScannerList = new List<LocalRecords>();
                        break;
                    case ScannerType.RunHistScanner:
                        RunHistScannerList = new List<LocalRecords>();
                        break;
                    case ScannerType.RecentDocsScanner:
                        RecentDocsScannerList = new List<LocalRecords>();
                        break;
                    case ScannerType.FileHistoryScanner:
                        FileHistoryScannerList = new List<LocalRecords>();
                        break;
                    case ScannerType.PaintRecentScanner:
                        PaintRecentScannerList = new List<LocalRecords>();
                        break;
                }

                // With no file the list stays empty but non-null, which is enough for a later Save
                // to write it.
                if (File.Exists(filename))
                {
                    using (Stream stream = File.OpenRead(filename))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(stream, desProvider.CreateDecryptor(desProvider.Key, desProvider.IV),
                            CryptoStreamMode.Read))
                        {
                            var deserializer = new BinaryFormatter();
                            stream.Position = 0;
                            // The file must hold a List<LocalRecords>; any other content throws,
                            // and the catch below leaves the list empty or partly filled.
                            foreach (LocalRecords record in (List<LocalRecords>)deserializer.Deserialize(cryptoStream))
                            {
                                // Each record is rebuilt from Title and Value alone, so no other
                                // fields are carried into the cache.
                                LocalRecords lr = new LocalRecords(record.Title, record.Value);
                                switch (type)
                                {
                                    case ScannerType.RecycleScanner:
                                        RecycleScannerList.Add(lr);
                                        break;
                                    case ScannerType.WindowsMediaScanner:
                                        WindowsMediaScannerList.Add(lr);
                                        break;
                                    case ScannerType.WindowsTempScanner:
                                        WindowsTempScannerList.Add(lr);
                                        break;
                                    case ScannerType.WordpadRecentScanner:
                                        WordpadRecentScannerList.Add(lr);
                                        break;
                                    case ScannerType.BrokenShortsScanner:
                                        BrokenShortsScannerList.Add(lr);
                                        break;
                                    case ScannerType.ClipboardScanner:
                                        ClipboardScannerList.Add(lr);
                                        break;
                                    case ScannerType.RunHistScanner:
                                        RunHistScannerList.Add(lr);
                                        break;
                                    case ScannerType.RecentDocsScanner:
                                        RecentDocsScannerList.Add(lr);
                                        break;
                                    case ScannerType.FileHistoryScanner:
                                        FileHistoryScannerList.Add(lr);
                                        break;
                                    case ScannerType.PaintRecentScanner:
                                        PaintRecentScannerList.Add(lr);
                                        break;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Only the stack trace is logged; the exception itself is kept in LastError.
                lastError = e;
                Logger.Write(Resources.DefaultCategory, e.StackTrace);
            }

        }

        /// <summary>
        /// Writes one list to its kind's file, replacing any earlier one; errors are logged and
        /// stored, never thrown.
        /// </summary>
        private static void SaveToFile(ScannerType type, List<LocalRecords> list)
        {
            try
            {
                string filename = GetFileName(type);
                if (filename == null) return;
                // The old file is removed first; if that fails, FileMode.Create below still
                // truncates it.
                if (File.Exists(filename))
                    DeleteSerializedFile(filename);

                DESCryptoServiceProvider desProvider = Crypto.DesCryptoServiceProvider;

                using (Stream stream = File.Open(filename, FileMode.Create))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(stream, desProvider.CreateEncryptor(desProvider.Key, desProvider.IV),
                        CryptoStreamMode.Write))
                    {
                        var serializer = new BinaryFormatter();
                        // The final padded block is written when the CryptoStream is disposed,
                        // before the file stream closes, which is why the usings are nested in
                        // this order.
                        serializer.Serialize(cryptoStream, list);
                    }
                }
            }
            catch (Exception e)
            {
                lastError = e;
                Logger.Write("[ViewRecords.SaveToFile]", e.StackTrace);
            }

        }

        /// <summary>
        /// A null name is ignored; a delete failure is logged but not stored in LastError.
        /// </summary>
        public static void DeleteSerializedFile(string fileName)
        {
            if (fileName == null) return;
            try
            {
                File.Delete(fileName);
            }
            catch (Exception e)
            {
                Logger.Write(Resources.DefaultCategory, e.StackTrace);
            }
        }

        /// <summary>
        /// Maps a scanner kind to its file in the documents folder, with names taken from
        /// resources.
        /// </summary>
        public static string GetFileName(ScannerType scannerType)
        {
            if (documentsFolder == null) return null;
            try
            {
                switch (scannerType)
                {
                    case ScannerType.RecycleScanner:
                        return Path.Combine(documentsFolder, Resources.RecycleBin);
                    case ScannerType.WindowsMediaScanner:
                        return Path.Combine(documentsFolder, Resources.WindowsMedia);
                    case ScannerType.WindowsTempScanner:
                        return Path.Combine(documentsFolder, Resources.WindowsTemp);
                    case ScannerType.WordpadRecentScanner:
                        return Path.Combine(documentsFolder, Resources.WordpadRecent);
                    case ScannerType.BrokenShortsScanner:
                        return Path.Combine(documentsFolder, Resources.ShortcutCleaner);
                    case ScannerType.ClipboardScanner:
                        return Path.Combine(documentsFolder, Resources.FormClipboard);
                    case ScannerType.RunHistScanner:
                        return Path.Combine(documentsFolder, Resources.PathRun);
                    case ScannerType.RecentDocsScanner:
                        return Path.Combine(documentsFolder, Resources.PathRecentDocs);
                    case ScannerType.FileHistoryScanner:
                        return Path.Combine(documentsFolder, Resources.FileHistory);
                    case ScannerType.PaintRecentScanner:
                        return Path.Combine(documentsFolder, Resources.PaintRecent);
                }
            }
            catch { }
            // Reached for Unknown, for any unlisted value and after a swallowed error.
            return null;
        }

    }
}
