/*
 * Reads whatever the clipboard holds into at most one record, and empties the clipboard on Delete.
 * Every clipboard call goes through RunSta, which starts a single-threaded-apartment thread, runs
 * the action there and waits for it to end, so Analyse and Delete still return only after the
 * clipboard work is done. Delete reports the count from the last Analyse.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Alvolia.Properties;
using Setup;
using Util;

namespace Alvolia
{
    /// <summary>
    /// Finds what the clipboard holds (one item: its text, or the names of its formats) and clears
    /// it. The clipboard is only reached from a single-threaded apartment, so each call runs on a
    /// thread of its own.
    /// </summary>
    public class ClipboardScanner : Scanner
    {
        public int No;
        private readonly List<LocalRecords> records = new List<LocalRecords>();

        public override bool Analyse()
        {
            base.Analyse();
            No = 0;
            records.Clear();
            string content = null;
            // The lambda sets content on the other thread. It is safe to read below only because
            // RunSta joins that thread before returning.
            RunSta(() =>
            {
                var data = Clipboard.GetDataObject();
                // A missing data object, or one with no formats, leaves content null and nothing
                // is counted. Text wins over format names: a clipboard holding both text and an
                // image gives the text.
                if (data != null && data.GetFormats().Length > 0)
                    content = Clipboard.ContainsText() ? Clipboard.GetText() : string.Join(", ", data.GetFormats());
            });
            if (content != null)
            {
                No = 1;
                records.Add(new LocalRecords(ToString(), content));
                // A false from OnItemCollected stops the scan, and Analyse returns false without
                // writing the log line.
                if (!OnItemCollected(No)) return false;
            }
            Helper.WriteLog(string.Format("{0}: {1}", this, No));
            return true;
        }

        public override int Delete()
        {
            // The count is taken before clearing, so the result is what Analyse found, not what
            // the clipboard holds right now.
            var num = No;
            RunSta(Clipboard.Clear);
            No = 0;
            records.Clear();
            return num;
        }

        private static void RunSta(Action action)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // An exception inside the thread is logged here. Otherwise it would go
                    // unhandled on a worker thread. The caller only sees content left null.
                    Logger.Write("ClipboardScanner", ex.Message);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        public override int Count { get { return No; } }

        public static string GetSerializeName { get { return SerializeName(Helper.DocumentsFolder, Resources.FormClipboard); } }
        public override string SerializeFileName { get { return GetSerializeName; } }
        public override List<LocalRecords> Rezultati { get { return records; } }

        public override void Clear()
        {
            base.Clear();
            No = 0;
        }

        public override string ToString()
        {
            return "Clipboard";
        }
    }
}
