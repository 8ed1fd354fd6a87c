/*
 * Builds every scanner once and groups them into the category lists that a caller sums with
 * GetTotalItemCountIfScanned. The ten local scanners each have a property and also sit in
 * LocalScanners, so both routes reach the same object and its Scanned and Count state. The
 * instant-message list holds two scanners that have no property of their own.
 */
using System.Collections.Generic;

namespace Alvolia
{
    /// <summary>
    /// One instance of each scanner, and the lists by category that ScanReport sums. No scanner of
    /// this project finds passwords, browser history, profiles or cookies: those lists stay empty.
    /// </summary>
    public class PrivacyEngine
    {
        public PrivacyEngine()
        {
            RecycleScanner = new RecycleScanner();
            WindowsMediaScanner = new WindowsMediaScanner();
            WindowsTempScanner = new WindowsTempScanner();
            WordpadRecentScanner = new WordpadRecentScanner();
            BrokenShortsScanner = new BrokenShortsScanner();
            ClipboardScanner = new ClipboardScanner();
            RunHistScanner = new RunHistScanner();
            RecentDocsScanner = new RecentDocsScanner();
            FileHistoryScanner = new FileHistoryScanner();
            PaintRecentScanner = new PaintRecentScanner();
            // These four lists start empty and nothing here adds to them, so summing any of them
            // gives -1.
            UserPassScanners = new List<Scanner>();
            BrowserHistoryScanners = new List<Scanner>();
            ProfileScanners = new List<Scanner>();
            CookieScanners = new List<Scanner>();
            // These two instances can be reached only through this list.
            ImHistScanners = new List<Scanner> { new SkypeScanner(), new TrillianScanner() };
            // Holds the same objects assigned above, not copies.
            LocalScanners = new List<Scanner>
            {
                RecycleScanner, WindowsMediaScanner, WindowsTempScanner, WordpadRecentScanner, BrokenShortsScanner,
                ClipboardScanner, RunHistScanner, RecentDocsScanner, FileHistoryScanner, PaintRecentScanner
            };
        }

        public RecycleScanner RecycleScanner { get; private set; }
        public WindowsMediaScanner WindowsMediaScanner { get; private set; }
        public WindowsTempScanner WindowsTempScanner { get; private set; }
        public WordpadRecentScanner WordpadRecentScanner { get; private set; }
        public BrokenShortsScanner BrokenShortsScanner { get; private set; }
        public ClipboardScanner ClipboardScanner { get; private set; }
        public RunHistScanner RunHistScanner { get; private set; }
        public RecentDocsScanner RecentDocsScanner { get; private set; }
        public FileHistoryScanner FileHistoryScanner { get; private set; }
        public PaintRecentScanner PaintRecentScanner { get; private set; }

        public List<Scanner> UserPassScanners { get; private set; }
        public List<Scanner> BrowserHistoryScanners { get; private set; }
        public List<Scanner> ProfileScanners { get; private set; }
        public List<Scanner> CookieScanners { get; private set; }
        public List<Scanner> ImHistScanners { get; private set; }
        public List<Scanner> LocalScanners { get; private set; }

        /// <summary>
        /// The sum of Count over the scanners that are scanned, or -1 where none is.
        /// </summary>
        public int GetTotalItemCountIfScanned(List<Scanner> scanners)
        {
            // Starting at -1 lets a result of -1 mean that no scanner in the list was scanned,
            // which keeps it apart from 0, where scanners ran but found nothing. An empty list
            // also gives -1.
            var total = -1;
            foreach (var scanner in scanners)
            {
                // The first scanned scanner lifts the total from -1 to 0 before its Count is
                // added. For example, scanned with Count 3, then not scanned, then scanned with
                // Count 0, goes -1, 3, 3, 3, so the method returns 3.
                if (scanner.Scanned) total = (total < 0 ? 0 : total) + scanner.Count;
            }
            return total;
        }
    }
}
