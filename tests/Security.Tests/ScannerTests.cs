/*
 * Exercises the scanners against the running user's real state: HKCU registry keys, environment
 * variables that point appdata, LOCALAPPDATA and windir at fresh temp folders, the desktop and the
 * clipboard. Each fact seeds data with the static helpers, scans, checks counts and records, then
 * deletes and checks what is left. The shared RunMRU key and the process-wide variables are why
 * the assembly turns off parallel test runs. The last facts cover serializing, the scan report,
 * the record viewer's files and the URL list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Alvolia;
using Microsoft.Win32;
using Setup;
using Util.Browser;
using Util.CryptoTools;
using Xunit;

public class ScannerTests
{
    /// <summary>
    /// Several facts reseed this key, and SetValues clears it first, so no fact depends on
    /// another's leftovers.
    /// </summary>
    const string RunMru = @"Software\Microsoft\Windows\CurrentVersion\Explorer\RunMRU";

    /// <summary>
    /// A new folder under the temp path, named after a GUID in its 32-digit form; the facts never
    /// remove it.
    /// </summary>
    static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "sec-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Drops the key with all its subkeys (false: no error when it is missing), then makes it again
    /// with one string value per name. Called with no names, it leaves an empty key.
    /// </summary>
    static void SetValues(string key, params string[] names)
    {
        Registry.CurrentUser.DeleteSubKeyTree(key, false);
        using (var k = Registry.CurrentUser.CreateSubKey(key))
            foreach (var name in names) k.SetValue(name, "value of " + name);
    }

    /// <summary>
    /// Assumes the key exists: OpenSubKey gives null for a missing one.
    /// </summary>
    static string[] ValueNames(string key)
    {
        using (var k = Registry.CurrentUser.OpenSubKey(key)) return k.GetValueNames();
    }

    /// <summary>
    /// Opening a path that does not exist makes a new SQLite file, so this builds each test
    /// database from nothing. The statements run in the given order.
    /// </summary>
    static void Sql(string file, params string[] statements)
    {
        using (var conn = new SQLiteConnection("Data Source=" + file))
        {
            conn.Open();
            foreach (var statement in statements) new SQLiteCommand(statement, conn).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// SQLite returns COUNT(*) as a 64-bit integer, hence the long cast.
    /// </summary>
    static long Rows(string file, string table)
    {
        using (var conn = new SQLiteConnection("Data Source=" + file))
        {
            conn.Open();
            return (long)new SQLiteCommand("SELECT COUNT(*) FROM " + table, conn).ExecuteScalar();
        }
    }

    // Mono's registry gives key names lower-cased in RegistryKey.ToString(), so records are compared
    // without case.
    [Fact]
    public void RunHistScannerCountsAndDeletesTheRunList()
    {
        SetValues(RunMru, "a", "b", "MRUList");
        var scanner = new RunHistScanner();
        // Before any scan, the count reads as this marker rather than as a number.
        Assert.Equal("NSCN", scanner.CountString);
        var collected = new List<int>();
        var completed = false;
        // Each collected item raises ItemCollected with the running count; returning true lets the
        // scan go on.
        scanner.ItemCollected += (s, n) => { collected.Add(n); return true; };
        scanner.ScanCompleted += s => completed = true;
        Assert.True(scanner.Scan());
        // Only a and b count: the MRUList value is left out.
        Assert.Equal("2", scanner.CountString);
        Assert.Equal(new[] { 1, 2 }, collected);
        Assert.True(completed);
        Assert.Equal(new[] { @"HKEY_CURRENT_USER\" + RunMru + @"\a", @"HKEY_CURRENT_USER\" + RunMru + @"\b" },
            scanner.Records.Select(r => r.Value).OrderBy(v => v), StringComparer.OrdinalIgnoreCase);

        // A handler that returns false stops the scan at its first item, so Scan reports false and
        // Count stays 1.
        var stopped = new RunHistScanner();
        stopped.ItemCollected += (s, n) => false;
        Assert.False(stopped.Scan());
        Assert.Equal(1, stopped.Count);

        // Delete removes all three values, MRUList too, so it returns 3 where Count was 2.
        Assert.Equal(3, scanner.Delete());
        Assert.Empty(ValueNames(RunMru));
        Assert.Equal(0, scanner.Count);
    }

    [Theory]
    [InlineData(typeof(WindowsMediaScanner), @"Software\Microsoft\MediaPlayer\Player\RecentFileList", @"Software\Microsoft\MediaPlayer\Player\RecentURLList")]
    [InlineData(typeof(WordpadRecentScanner), @"Software\Microsoft\Windows\CurrentVersion\Applets\Wordpad\Recent File List", null)]
    [InlineData(typeof(PaintRecentScanner), @"Software\Microsoft\Windows\CurrentVersion\Applets\Paint\Recent File List", null)]
    [InlineData(typeof(RecentDocsScanner), @"Software\Microsoft\Windows\CurrentVersion\Explorer\RecentDocs", null)]
    [InlineData(typeof(FileHistoryScanner), @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSavePidlMRU\*", @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\LastVisitedPidlMRU")]
    public void RegistryListScannersFindAndDeleteTheirValues(Type type, string key1, string key2)
    {
        var keys = new[] { key1, key2 }.Where(k => k != null).ToArray();
        foreach (var key in keys) SetValues(key, "0", "1", "MRUListEx");
        // Each scanner comes from its parameterless constructor, which sets the keys it reads.
        var scanner = (RegistryScanner)Activator.CreateInstance(type);
        scanner.Scan();
        // MRUListEx orders the entries: the scanners that keep it out count two values a key.
        var perKey = type == typeof(RecentDocsScanner) || type == typeof(FileHistoryScanner) ? 2 : 3;
        // For example, WindowsMediaScanner with two keys gives 3 × 2 = 6, and FileHistoryScanner
        // with two keys gives 2 × 2 = 4.
        Assert.Equal(perKey * keys.Length, scanner.Count);
        Assert.All(scanner.Rezultati, r => Assert.Equal(scanner.ToString(), r.Title));
        // In every case here, Delete takes all three values of each key, MRUListEx included, so it
        // can return more than Count.
        Assert.Equal(3 * keys.Length, scanner.Delete());
        Assert.All(keys, k => Assert.Empty(ValueNames(k)));
    }

    [Fact]
    public void SkypeScannerCountsAndEmptiesTheThreeLayouts()
    {
        var appdata = NewFolder();
        var local = NewFolder();
        // Both variables are process-wide, and they point the scanner only at the fresh folders.
        Environment.SetEnvironmentVariable("appdata", appdata);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", local);
        // The classic layout is appdata\Skype\<user>\main.db, with timestamps in seconds.
        var classic = Path.Combine(appdata, "Skype", "user1", "main.db");
        Directory.CreateDirectory(Path.GetDirectoryName(classic));
        // The row with a NULL author must come back with an empty author.
        Sql(classic, "CREATE TABLE Messages(author, body_xml, timestamp INTEGER, flags INTEGER)",
            "INSERT INTO Messages VALUES('ann', 'hi', 1600000000, 0)",
            "INSERT INTO Messages VALUES(NULL, 'yo', 1600000100, 2)",
            "INSERT INTO Messages VALUES('bob', 'left out', 1600000200, 1)");
        // The store-app layout under LOCALAPPDATA holds a main.db whose timestamps are in
        // microseconds, plus a profile.db of accounts.
        var profile = Path.Combine(local, "Packages/Microsoft.SkypeApp_kzf8qxf38zg5c/LocalState", "data1", "skype", "u");
        Directory.CreateDirectory(profile);
        var main = Path.Combine(profile, "main.db");
        Sql(main, "CREATE TABLE Messages(author, body_xml, timestamp INTEGER, body_truncated INTEGER)",
            "INSERT INTO Messages VALUES('ann', 'new', 1600000000000000, 0)",
            "INSERT INTO Messages VALUES('ann', 'cut', 1600000000000001, 1)");
        var accounts = Path.Combine(profile, "profile.db");
        Sql(accounts, "CREATE TABLE Accounts(picture)", "INSERT INTO Accounts VALUES('me.png')");

        var scanner = new SkypeScanner();
        Assert.True(scanner.Scan());
        Assert.Equal(4, scanner.Count);
        // 1600000000000000 µs is 1,600,000,000 s after 1970-01-01 UTC, which is 2020-09-13
        // 12:26:40 UTC.
        Assert.Contains(scanner.Chats, c => c.Message == "new" && c.Timestamp == new DateTime(2020, 9, 13, 12, 26, 40, DateTimeKind.Utc));
        Assert.Contains(scanner.Chats, c => c.Message == "yo" && c.Author == "");
        // Delete empties every row of the three tables, 3 + 2 + 1 = 6, which is more than the 4
        // counted.
        Assert.Equal(6, scanner.Delete());
        Assert.Equal(0, Rows(classic, "Messages") + Rows(main, "Messages") + Rows(accounts, "Accounts"));
        Assert.Equal(0, scanner.Count);
    }

    [Fact]
    public void TrillianScannerCountsAndDeletesTheLogs()
    {
        var appdata = NewFolder();
        Environment.SetEnvironmentVariable("appdata", appdata);
        var log = Path.Combine(appdata, "Trillian", "users", "a.log");
        Directory.CreateDirectory(Path.GetDirectoryName(log));
        File.WriteAllLines(log, new[] { "[session start]", "Trillian 6", "hello", "world" });
        // A .txt file lies beside the log; afterwards, only a.log is checked to be gone.
        File.WriteAllText(Path.Combine(appdata, "Trillian", "users", "b.txt"), "not a log");
        var scanner = new TrillianScanner();
        scanner.Scan();
        Assert.Equal(2, scanner.Count);
        Assert.Equal(2, scanner.Delete());
        Assert.False(File.Exists(log));
        Assert.Equal(0, scanner.Count);
    }

    [Fact]
    public void WindowsTempScannerTakesOnlyTheFolderThatWindirNames()
    {
        var windir = NewFolder();
        Directory.CreateDirectory(Path.Combine(windir, "Temp", "sub"));
        File.WriteAllText(Path.Combine(windir, "Temp", "a.tmp"), "a");
        File.WriteAllText(Path.Combine(windir, "Temp", "sub", "b.tmp"), "b");
        var scanner = new WindowsTempScanner();
        // With the variable cleared, the scan finds nothing even though the folder exists.
        Environment.SetEnvironmentVariable("windir", null);
        scanner.Scan();
        Assert.Equal(0, scanner.Count);
        Environment.SetEnvironmentVariable("windir", windir);
        scanner.Scan();
        // Two files are found, because AllDirectories also reaches sub\b.tmp.
        Assert.Equal(2, scanner.Count);
        Assert.Equal(2, scanner.Delete());
        // Only files are checked, so the Temp and sub folders may stay.
        Assert.Empty(Directory.GetFiles(windir, "*", SearchOption.AllDirectories));
    }

    /// <summary>
    /// A shell link whose LinkInfo holds target as LocalBasePath (in the Unicode fields if unicode),
    /// after an IDList that the reader has to skip.
    /// </summary>
    static void WriteLink(string file, string target, bool unicode)
    {
        var body = new MemoryStream();
        var w = new BinaryWriter(body);
        // Header: HeaderSize 0x4C, a zero 16-byte CLSID and LinkFlags 0x1 | 0x2
        // (HasLinkTargetIDList, HasLinkInfo). Zeros then fill it up to 0x4C bytes, since 4 + 16 +
        // 4 = 24 are already written.
        w.Write(0x4C); w.Write(new byte[16]); w.Write(0x1 | 0x2); w.Write(new byte[0x4C - 24]);
        // An IDList of size 4, all zeros, which the reader must step over to reach LinkInfo.
        w.Write((ushort)4); w.Write(new byte[4]);
        // 0x1C is the ANSI LinkInfo header; 0x24 adds the two Unicode offsets.
        var headerSize = unicode ? 0x24 : 0x1C;
        var path = unicode ? Encoding.Unicode.GetBytes(target + "\0") : Encoding.ASCII.GetBytes(target + "\0");
        var nul = new byte[unicode ? 2 : 1];
        // LinkInfoSize, LinkInfoHeaderSize and LinkInfoFlags 0x1 (VolumeIDAndLocalBasePath). For
        // an ANSI target of 20 characters, the size is 0x1C + 21 + 1 = 50.
        w.Write(headerSize + path.Length + nul.Length); w.Write(headerSize); w.Write(0x1);
        // VolumeIDOffset 0, LocalBasePathOffset (0 for Unicode), CommonNetworkRelativeLinkOffset
        // 0, and CommonPathSuffixOffset just after the path.
        w.Write(0); w.Write(unicode ? 0 : headerSize); w.Write(0); w.Write(unicode ? 0 : headerSize + path.Length);
        // LocalBasePathOffsetUnicode and CommonPathSuffixOffsetUnicode.
        if (unicode) { w.Write(headerSize); w.Write(headerSize + path.Length); }
        // nul is the empty common path suffix.
        w.Write(path); w.Write(nul);
        File.WriteAllBytes(file, body.ToArray());
    }

    [Fact]
    public void BrokenShortsScannerFindsAndDeletesLinksToMissingTargets()
    {
        // This is the real desktop of the user running the tests, made if missing. The final check
        // expects it to hold only this fact's files.
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        Directory.CreateDirectory(desktop);
        var targets = NewFolder();
        var kept = Path.Combine(targets, "kept.txt");
        File.WriteAllText(kept, "x");
        WriteLink(Path.Combine(desktop, "good.lnk"), kept, false);
        WriteLink(Path.Combine(desktop, "gone.lnk"), Path.Combine(targets, "gone.txt"), false);
        // A non-ASCII name, carried in the Unicode fields.
        WriteLink(Path.Combine(desktop, "gone-unicode.lnk"), Path.Combine(targets, "gönë.txt"), true);
        // Not a link: it is neither listed nor deleted.
        File.WriteAllText(Path.Combine(desktop, "garbage.lnk"), "no link");
        var scanner = new BrokenShortsScanner();
        scanner.Scan();
        // Ordinal order puts '-' (0x2D) before '.' (0x2E).
        Assert.Equal(new[] { "gone-unicode.lnk", "gone.lnk" }, scanner.Rezultati.Select(r => Path.GetFileName(r.Value)).OrderBy(n => n, StringComparer.Ordinal));
        Assert.Equal(2, scanner.Delete());
        Assert.Equal(new[] { "garbage.lnk", "good.lnk" }, Directory.GetFiles(desktop).Select(Path.GetFileName).OrderBy(n => n));
    }

    /// <summary>
    /// Clipboard calls need a single-threaded apartment, so the action runs on its own STA thread,
    /// and Join waits for it to finish.
    /// </summary>
    static void OnSta(Action action)
    {
        var thread = new Thread(() => action());
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
    }

    [Fact]
    public void ClipboardScannerFindsAndClearsTheClipboard()
    {
        OnSta(() => Clipboard.SetText("secret"));
        var scanner = new ClipboardScanner();
        scanner.Scan();
        Assert.Equal(1, scanner.Count);
        Assert.Equal("secret", scanner.Rezultati.Single().Value);
        Assert.Equal(1, scanner.Delete());
        // A second scan finds nothing, which shows that Delete emptied the clipboard.
        scanner.Scan();
        Assert.Equal(0, scanner.Count);
    }

    [Fact]
    public void SerializeWritesTheScannerAsDesEncryptedXml()
    {
        SetValues(RunMru, "a");
        var scanner = new RunHistScanner();
        scanner.Scan();
        scanner.Serialize();
        // The provider's own Key and IV decrypt the file, so Serialize must have encrypted with
        // them.
        var des = Crypto.DesCryptoServiceProvider;
        using (var stream = new CryptoStream(File.OpenRead(scanner.SerializeFileName), des.CreateDecryptor(des.Key, des.IV), CryptoStreamMode.Read))
        {
            var xml = new StreamReader(stream).ReadToEnd();
            Assert.Contains("<RunHistScanner", xml);
            Assert.Contains(@"<Value>HKEY_CURRENT_USER\" + RunMru + @"\a</Value>", xml, StringComparison.OrdinalIgnoreCase);
        }
        scanner.DeleteSerializedFile();
        Assert.False(File.Exists(scanner.SerializeFileName));
    }

    [Fact]
    public void ScanReportSavesAndReadsTheSums()
    {
        SetValues(RunMru, "a", "b");
        var engine = new PrivacyEngine();
        // -1 means no scanner of the list has been scanned yet.
        Assert.Equal(-1, engine.GetTotalItemCountIfScanned(engine.LocalScanners));
        engine.RunHistScanner.Scan();
        engine.WindowsMediaScanner.Scan();
        var path = Path.Combine(NewFolder(), "report.rpt");
        Assert.True(new ScanReport(path).Save(engine));
        Assert.DoesNotContain("2;", File.ReadAllText(path));
        var report = new ScanReport(path);
        // Only the two scanned local scanners add to the sum, which is read back as a string.
        Assert.Equal(engine.RunHistScanner.Count + engine.WindowsMediaScanner.Count + "", report.SumLocalFiles);
        // No IM scanner was scanned, so that sum is N/A, and TotalSum is the local sum alone.
        Assert.Equal(Helper.NoInfo, report.SumImHist);
        Assert.Equal(report.SumLocalFiles, report.TotalSum);
        Assert.False(report.NothingScanned);
        // NothingFound is true exactly when the total is "0".
        Assert.Equal(report.TotalSum == "0", report.NothingFound);
        // With no names, the key is left empty, so both scans give 0.
        SetValues(RunMru);
        engine.RunHistScanner.Scan();
        engine.WindowsMediaScanner.Scan();
        Assert.True(engine.RunHistScanner.Count + engine.WindowsMediaScanner.Count == 0);
        Assert.True(new ScanReport(path).Save(engine));
        Assert.True(new ScanReport(path).NothingFound);
        // report was read before the second save, so its date is that of the first save.
        Assert.True(report.LastScanDate > DateTime.Now.AddMinutes(-5));

        // With no file, nothing counts as scanned and every sum is N/A. NothingFound is false
        // because N/A is not "0".
        var missing = new ScanReport(Path.Combine(NewFolder(), "none.rpt"));
        Assert.True(missing.NothingScanned);
        Assert.Equal(Helper.NoInfo, missing.TotalSum);
        Assert.Equal(Helper.NoInfo, missing.SumLocalFiles);
        Assert.False(missing.NothingFound);
    }

    [Fact]
    public void ViewRecordsReplacesTheSerializedFileWithTheRecords()
    {
        SetValues(RunMru, "a", "b");
        var engine = new PrivacyEngine();
        engine.RunHistScanner.Scan();
        engine.RunHistScanner.Serialize();
        // Each type's file is the one its scanner serializes to: Serialize makes it, Save replaces it.
        foreach (ViewRecords.ScannerType type in Enum.GetValues(typeof(ViewRecords.ScannerType)))
            if (type != ViewRecords.ScannerType.Unknown)
                Assert.Equal(((Scanner)typeof(PrivacyEngine).GetProperty(type.ToString()).GetValue(engine)).SerializeFileName, ViewRecords.GetFileName(type));
        // Loads the list from the file that Serialize just wrote.
        ViewRecords.LoadFromFile(ViewRecords.ScannerType.RunHistScanner);
        // Save writes each scanner's current records over its file.
        Assert.True(ViewRecords.Save(engine));
        // Cleared so that the next load must fill the list from the saved file.
        ViewRecords.RunHistScannerList = null;
        ViewRecords.LoadFromFile(ViewRecords.ScannerType.RunHistScanner);
        // The same titles and values, in the same order as the scanner holds them.
        Assert.Equal(engine.RunHistScanner.Records.Select(r => r.Title + r.Value), ViewRecords.RunHistScannerList.Select(r => r.Title + r.Value));
        // On a first run there is no file yet: Save makes it.
        ViewRecords.DeleteSerializedFile(engine.RunHistScanner.SerializeFileName);
        Assert.True(ViewRecords.Save(engine));
        ViewRecords.LoadFromFile(ViewRecords.ScannerType.RunHistScanner);
        // Both values, a and b, come back.
        Assert.Equal(2, ViewRecords.RunHistScannerList.Count);
    }

    [Fact]
    public void UrlManagerKeepsLowerCasedUniqueUrls()
    {
        // The first two entries differ only in case.
        UrlManager.Save(new List<URL>
        {
            new URL { Url = "HTTP://A.example", Checked = true },
            new URL { Url = "http://a.example", Checked = false },
            new URL { Url = "b.example", Checked = false }
        });
        var urls = UrlManager.Load();
        Assert.Equal(new[] { "http://a.example:True", "b.example:False" }, urls.Select(u => u.Url + ":" + u.Checked));
        UrlManager.Save(new List<URL>());
        // Saving an empty list leaves URL.DAT in the data folder at zero bytes, and loading it
        // gives no URLs.
        Assert.Equal(0, new FileInfo(Path.Combine(Helper.DocumentsFolder, "URL.DAT")).Length);
        Assert.Empty(UrlManager.Load());
    }
}
