/*
 * Lists the Windows Recycle Bin through the shell's COM namespace and empties it. Analyse opens
 * the bin with GetRecycleBinFolder and sizes each entry with GetItemSize. For each entry it raises
 * the base ItemCollected progress, which can cancel the scan, and then ScanFileChanged. No, Items,
 * records and totalSize are filled by Analyse and all reset by Delete, while Clear resets only the
 * Scanned flag and No. Delete calls SHEmptyRecycleBin and, when that returns a nonzero HRESULT,
 * runs cmd.exe to remove the system drive's $Recycle.bin instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Setup;
using Shell32;
using Util;

namespace Alvolia
{
    public class RecycleScanner : Scanner
    {
        /// <summary>
        /// Running count of collected entries, returned by Count and passed to both progress
        /// callbacks. Analyse does not reset it, so repeated scans keep counting up until Delete or
        /// Clear.
        /// </summary>
        public int No;
        /// <summary>
        /// Sum in bytes of GetItemSize over the entries already added to records. Only Analyse adds
        /// to it and only Delete zeroes it.
        /// </summary>
        private long totalSize;
        private FileDetail fileDetailHandler;
        private readonly List<LocalRecords> records = new List<LocalRecords>();
        public List<FileItem> Items = new List<FileItem>();

        /// <summary>
        /// Lock-free accessors: read the current delegate, build the combined list, and store it
        /// with CompareExchange only if the field still holds the value that was read. If another
        /// thread changed it meanwhile, retry from that newer value.
        /// </summary>
        public event FileDetail ScanFileChanged
        {
        	add
        	{
        		FileDetail fileDetail = this.fileDetailHandler;
        		FileDetail fileDetail2;
        		do
        		{
        			fileDetail2 = fileDetail;
        			FileDetail value2 = (FileDetail)Delegate.Combine(fileDetail2, value);
        			// CompareExchange returns what the field held before the call, so the loop
        			// ends exactly when the swap took place.
        			fileDetail = Interlocked.CompareExchange<FileDetail>(ref this.fileDetailHandler, value2, fileDetail2);
        		}
        		while (fileDetail != fileDetail2);
        	}
        	remove
        	{
        		FileDetail fileDetail = this.fileDetailHandler;
        		FileDetail fileDetail2;
        		do
        		{
        			fileDetail2 = fileDetail;
        			// Same retry loop as add, using Delegate.Remove. Removing a handler that was
        			// never added leaves the list unchanged.
        			FileDetail value2 = (FileDetail)Delegate.Remove(fileDetail2, value);
        			fileDetail = Interlocked.CompareExchange<FileDetail>(ref this.fileDetailHandler, value2, fileDetail2);
        		}
        		while (fileDetail != fileDetail2);
        	}
        }

        /// <summary>
        /// Returns false only when an ItemCollected handler asks to stop. Any exception is logged
        /// and the method still returns true with whatever was collected up to that point.
        /// </summary>
        public override bool Analyse()
        {
            // Scanned is set before enumeration, so a scan that throws or is cancelled still
            // counts as scanned.
            base.Analyse();
            Folder folder = null;
            try
            {
                folder = GetRecycleBinFolder();
                FolderItems items = folder.Items();
                string path = string.Empty;
                foreach (FolderItem2 folderItem in items)
                {
                    path = folderItem.Path;
                    long size = GetItemSize(folderItem);
                    FileItem item = new FileItem(path, size, folderItem.IsFolder);
                    Items.Add(item);
                    No++;
                    // Cancellation is checked before totalSize and records are updated. On a stop,
                    // the last entry is in Items and counted in No but is missing from records and
                    // totalSize.
                    if (!OnItemCollected(No))
                    {
                        return false;
                    }
                    // Subscribers get the same running count, and each notification adds a 10 ms
                    // pause. With no subscribers there is no pause.
                    if (fileDetailHandler != null)
                    {
                        fileDetailHandler(No);
                        Thread.Sleep(10);
                    }
                    totalSize += size;
                    // Pairs the category name "RECYCLEBIN" from ToString with the entry's path.
                    LocalRecords record = new LocalRecords(ToString(), path);
                    records.Add(record);
                }
                Helper.WriteLog(string.Format("Items: {0}", Count));
            }
            catch (Exception ex)
            {
                Logger.Write("RecycleScanner.Analyse", ex.Message);
            }
            finally
            {
                // Runs on normal completion, on the early return after cancellation and after an
                // exception, so the folder's runtime-callable wrapper is released in every case.
                if (folder != null) Marshal.ReleaseComObject(folder);
            }
            return true;
        }
        /// <summary>
        /// A file is measured on disk. A folder takes the shell's own size, and if that is missing
        /// the folder's children are summed recursively. Links always count as 0, and any failure
        /// yields 0 or the partial sum.
        /// </summary>
        private long GetItemSize(FolderItem item)
        {
            try
            {
                // For a non-folder the length comes from disk at item.Path. A missing file or an
                // access error lands in the catch and yields 0.
                if (!item.IsFolder)
                {
                    FileInfo fileInfo = new FileInfo(item.Path);
                    return fileInfo.Length;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0L;
            }
            long size = 0L;
            try
            {
                if (item.IsLink)
                {
                    return 0L;
                }
                // The shell's Size is used only when the item's type text contains "folder" or
                // "file", compared in lower case, and the Size is positive. An item whose Size is
                // 0 falls through to summing its children.
                if ((item.Type.ToLower().Contains("folder") || item.Type.ToLower().Contains("file")) && item.Size > 0L)
                {
                    return item.Size;
                }
                // Recurses as deep as the folder nesting goes, and each child contributes its own
                // file length, shell size or sub-sum.
                foreach (FolderItem2 folderItem in ((Folder)item.GetFolder).Items())
                {
                    size += GetItemSize(folderItem);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return size;
        }
        /// <summary>
        /// Late-binds Shell.Application by ProgID and invokes its NameSpace method with the shell's
        /// special-folder constant for the Recycle Bin. A failure here is caught by Analyse.
        /// </summary>
        private Folder GetRecycleBinFolder()
        {
            Type typeFromProgID = Type.GetTypeFromProgID("Shell.Application");
            object obj = Activator.CreateInstance(typeFromProgID);
            return (Folder)typeFromProgID.InvokeMember("NameSpace", BindingFlags.InvokeMethod, null, obj, new object[]
            {
                10
            });
        }
        public override int Count { get { return No; } }
        /// <summary>
        /// Always returns 0 and clears the count, records, Items and totalSize, even if emptying
        /// failed.
        /// </summary>
        public override int Delete()
        {
            try
            {
                // A null drive path asks the shell to empty the bin on every drive. The flags
                // suppress the confirmation dialog, progress window and sound so the call runs
                // unattended. The HRESULT is cast to uint so that failure codes log as positive
                // numbers, and 0 means success.
                uint hresult = (uint)RecycleScanner.SHEmptyRecycleBin(IntPtr.Zero, null, RecycleFlags.NoConfirmation | RecycleFlags.NoProgressUI | RecycleFlags.NoSound);
                if (hresult != 0u)
                {
                    Logger.Write(string.Format("ShEmptyRecycleBin: Error {0}", Convert.ToString(hresult)), false);
                    // The fallback removes only the system drive's $Recycle.bin tree, quietly and
                    // without prompting. cmd expands %systemdrive% itself.
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        Arguments = "/C RD /S /Q %systemdrive%\\$Recycle.bin",
                        FileName = "cmd.exe",
                        CreateNoWindow = true
                    };
                    try
                    {
                        using (Process process = Process.Start(startInfo))
                        {
                            // Blocks until cmd exits. The OK line below is written whatever the
                            // exit code was, and the icon refresh follows.
                            process.WaitForExit();
                        }
                        RecycleScanner.SHUpdateRecycleBinIcon();
                        Logger.Write("ShEmptyRecycleBin2: OK", false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write("ShEmptyRecycleBin2: Error " + ex.Message, ex.StackTrace);
                    }
                }
            }
            catch (AccessViolationException ex2)
            {
                Logger.Write("Oprezno... iznimka", ex2.Message);
            }
            No = 0;
            records.Clear();
            Items.Clear();
            totalSize = 0;
            return 0;
        }
        public static string GetSerializeName { get { return SerializeName(Helper.DocumentsFolder, "RECYCLEBIN.SER"); } }
        public override string SerializeFileName { get { return GetSerializeName; } }
        /// <summary>
        /// Hands out the live records list itself, so changes made by callers are seen here.
        /// </summary>
        public override List<LocalRecords> Rezultati { get { return records; } }
        public override void Clear()
        {
            base.Clear();
            No = 0;
        }
        public override string ToString()
        {
            return "RECYCLEBIN";
        }
        /// <summary>
        /// Receives the running entry count No.
        /// </summary>
        public delegate void FileDetail(int count);
        [Flags]
        private enum RecycleFlags : uint
        {
            NoConfirmation = 0x1,
            NoProgressUI = 0x2,
            NoSound = 0x4
        }
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHQueryRecycleBin([MarshalAs(UnmanagedType.LPTStr)] string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);
        [DllImport("Shell32.dll")]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string sDrivePath, RecycleFlags dwFlags);
        [DllImport("Shell32.dll")]
        private static extern IntPtr SHUpdateRecycleBinIcon();
        /// <summary>
        /// Mirrors the Win32 SHQUERYRBINFO. The caller sets cbSize to the marshalled size, and
        /// SHQueryRecycleBin then fills in the total bytes and the item count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct SHQUERYRBINFO
        {
            public int cbSize;
            public ulong i64Size;
            public ulong i64NumItems;
        }
    }
}
