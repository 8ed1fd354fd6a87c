/*
 * Abstract base for all scanners. Subclasses supply Analyse, Delete, Count, SerializeFileName and
 * Rezultati. The base supplies the Scanned and Checked flags, progress and completion events,
 * event throttling and encrypted XML serialization. Scan runs Analyse and then raises
 * ScanCompleted whatever Analyse returned. Within Analyse, subclasses call OnItemCollected with a
 * running count, and a handler returning false asks the scan to stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using Util;
using Util.CryptoTools;

namespace Alvolia
{
    /// <summary>
    /// Returning true lets the scan continue; false asks it to stop.
    /// </summary>
    public delegate bool ScannerItemCollectedDelegate(Scanner scanner, int count);
    public delegate void ScannerCompletedDelegate(Scanner scanner);

    [Serializable]
    public abstract class Scanner
    {
        /// <summary>
        /// Names that subclasses skip while analysing; the base itself never reads it.
        /// </summary>
        protected List<string> ExcludedList = new List<string>();
        protected Scanner()
        {
            // By default every 20th event passes ShouldSkipEvent and Sleep waits 40 ms.
            EventOnEvery = 20L;
            SleepTime = 40;
        }
        public event ScannerItemCollectedDelegate ItemCollected;
        public event ScannerCompletedDelegate ScanCompleted;
        public bool Scanned { get; set; }
        public bool Checked { get; set; }
        public bool ScannedAndChecked { get { return (Scanned && Checked); } }
        public long EventOnEvery { get; set; }
        public int SleepTime { get; set; }
        protected long EventCount { get; set; }
        /// <summary>
        /// True once scanned when every item is selected. Since CountSelected defaults to Count,
        /// this holds after any scan unless a subclass overrides it.
        /// </summary>
        protected bool AllHasToBeDeleted { get { return Scanned && Count == CountSelected(); } }
        public abstract int Count { get; }
        public virtual bool Analyse()
        {
            Scanned = true;
            return true;
        }
        public virtual void Clear()
        {
            Scanned = false;
        }
        protected bool OnItemCollected(int count)
        {
            // With no subscribers the scan continues. With several subscribers, only the last
            // handler's return value counts.
            return ItemCollected == null || ItemCollected.Invoke(this, count);
        }
        private void OnScanCompleted()
        {
            if (ScanCompleted != null)
            {
                ScanCompleted.Invoke(this);
            }
        }
        public bool Scan()
        {
            bool result = Analyse();
            OnScanCompleted();
            return result;
        }
        public abstract int Delete();
        public bool ShouldSkipEvent
        {
            // Increments on every read. With EventOnEvery 20, reads 1 to 19 return true and the
            // 20th returns false. An EventOnEvery of 0 makes the modulo throw.
            get { return (++EventCount % EventOnEvery) != 0; }
        }
        protected static string SerializeName(string folder, string filename)
        {
            return Path.Combine(folder, filename);
        }
        public void DeleteSerializedFile()
        {
            try
            {
                File.Delete(SerializeFileName);
            }
            catch (Exception ex)
            {
                Logger.Write("Scanner: Deleting serialized file failed...", ex.Message);
            }
        }
        /// <summary>
        /// Writes this object's runtime type as XML through a DES encryptor taken from Crypto.
        /// FileMode.Create truncates any old file, and a failure is only logged.
        /// </summary>
        public void Serialize()
        {
            try
            {
                DESCryptoServiceProvider desCryptoServiceProvider = Crypto.DesCryptoServiceProvider;
                using (FileStream fileStream = new FileStream(SerializeFileName, FileMode.Create))
                {
                    // The CryptoStream is disposed before the FileStream, so the final padded
                    // block is flushed into the file before it closes.
                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, desCryptoServiceProvider.CreateEncryptor(desCryptoServiceProvider.Key, desCryptoServiceProvider.IV), CryptoStreamMode.Write))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(GetType());
                        xmlSerializer.Serialize(cryptoStream, this);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }
        public abstract string SerializeFileName { get; }
        public abstract List<LocalRecords> Rezultati { get; }
        public virtual int CountSelected()
        {
            return Count;
        }
        public virtual int GetCountBeforeScan()
        {
            return 0;
        }
        public string CountString
        {
            get
            {
                if (!Scanned)
                {
                    // "NSCN" marks a scanner that has not been scanned since the last Clear.
                    return "NSCN";
                }
                return Convert.ToString(Count);
            }
        }
        public void Sleep()
        {
            Thread.Sleep(SleepTime);
        }
        public long GetEventOnEvery()
        {
            return EventOnEvery;
        }
        public virtual void CheckAll()
        {
        }
    }
}
