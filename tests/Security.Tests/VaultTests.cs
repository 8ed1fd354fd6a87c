/*
 * Drives DatabaseDriver against a real SQLite file: creating and encrypting it, categories,
 * records, changing the password, the rescue data that Close appends and Open strips, and the JSON
 * export. Every fact starts from NewVault, which deletes the file, creates and opens it as new,
 * and sets the question and answer that Close writes. Scalar goes around the driver with its own
 * connection to check raw column values. Titles lists what a full read returns, sorted.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Alvolia.Manager;
using Newtonsoft.Json.Linq;
using Util.CryptoTools;
using Xunit;

public class VaultTests
{
    const string Password = "s3cret";
    /// <summary>
    /// The same file is shared by every fact in the class.
    /// </summary>
    static readonly string File1 = DatabaseDriver.DatabaseFile;

    // A new vault, opened the vault's own way, with the rescue data that each later Close writes.
    static DatabaseDriver NewVault()
    {
        // File.Delete throws when the folder is missing, so the folder is created first.
        Directory.CreateDirectory(DatabaseDriver.LocalAppData);
        File.Delete(File1);
        // "Bin" is the name the bin category gets when something is first moved to it.
        var db = new DatabaseDriver(new[] { "Logins", "Notes" }, "Bin", "Deleted items");
        Assert.True(DatabaseDriver.CreateDatabase(Password));
        Assert.True(db.Open(File1, Password, "me@example.com", isNew: true));
        db.Question = "Pet?";
        db.Answer = "Rex";
        return db;
    }

    static object Scalar(string sql)
    {
        // The connection only opens with the same password transform the driver uses, the password
        // run through Crypto.Xor.
        using (var conn = new SQLiteConnection("Data Source=" + File1 + ";Password=" + new Crypto(4018).Xor(Password)))
        {
            conn.Open();
            return new SQLiteCommand(sql, conn).ExecuteScalar();
        }
    }

    static string[] Titles(DatabaseDriver db)
    {
        var titles = new System.Collections.Generic.List<string>();
        db.BeginRecordRead();
        while (db.GetNextRecord()) titles.Add(db.CurrentRecord.Title);
        // Sorting makes the asserts independent of the order the read returns.
        return titles.OrderBy(t => t).ToArray();
    }

    [Fact]
    public void CreateDatabaseMakesAnEncryptedFileThatOnlyItsPasswordOpens()
    {
        var db = NewVault();
        db.Close();
        var head = new byte[16];
        using (var file = File.OpenRead(File1)) file.Read(head, 0, 16);
        // A plain SQLite file begins with "SQLite format 3\0"; different bytes show the file is
        // encrypted.
        Assert.NotEqual("SQLite format 3\0", System.Text.Encoding.ASCII.GetString(head));
        var length = new FileInfo(File1).Length;
        // A failed Open leaves the file, rescue data and all, as it found it.
        Assert.False(db.Open("wrong"));
        Assert.Equal(length, new FileInfo(File1).Length);
        Assert.True(db.Open(Password));
        Assert.True(db.IsOpen);
        db.Close(true);
        // An empty password makes CreateDatabase fail.
        Assert.False(DatabaseDriver.CreateDatabase(""));
    }

    [Fact]
    public void CategoriesAreAddedChangedMovedAndDeleted()
    {
        var db = NewVault();
        // Category 1 is shown under the first category name the driver was given.
        Assert.Equal(1, db.AddCategory("First", "", 0));
        var mail = db.AddCategory("Mail", "mail logins", 0);
        var work = db.AddCategory("Work", "work logins", mail);
        Assert.True(mail > 0 && work > mail);
        // Categories lists top-level entries only; Work appears as a child of Mail.
        Assert.Equal(new[] { "Logins", "Mail" }, db.Categories.Select(c => c.Name));
        Assert.Equal("Work", db.GetCategory(mail).Children.Single().Name);
        Assert.True(db.HasCategory("Mail"));
        Assert.Equal(mail, Convert.ToInt32(Scalar("SELECT ParentId FROM Groups WHERE ID=" + work)));

        // The three-argument overload keeps the parent; the four-argument one sets it, here to 0.
        db.UpdateCategory(mail, "Email", "tip");
        db.UpdateCategory(work, "Job", "tip", 0);
        Assert.Equal("Email", db.GetCategory(mail).Name);
        Assert.Equal("Job", db.GetCategory(work).Name);
        Assert.Equal(0, Convert.ToInt32(Scalar("SELECT ParentId FROM Groups WHERE ID=" + work)));
        db.UpdateCategory(work, mail);
        Assert.Equal(mail, Convert.ToInt32(Scalar("SELECT ParentId FROM Groups WHERE ID=" + work)));
        // This overload stores NULL for top level, while the four-argument overload stored 0.
        db.UpdateCategory(work, 0);
        Assert.IsType<DBNull>(Scalar("SELECT ParentId FROM Groups WHERE ID=" + work));
        db.MoveCategory(work, mail);
        Assert.Equal(mail, Convert.ToInt32(Scalar("SELECT ParentId FROM Groups WHERE ID=" + work)));

        // The first move to the bin creates the Bin category with a newer id, sets DeletedID to it
        // and makes it the parent.
        db.MoveCategoryToBin(work);
        Assert.True(db.DeletedID > work);
        Assert.Equal(db.DeletedID, Convert.ToInt32(Scalar("SELECT ParentId FROM Groups WHERE ID=" + work)));
        Assert.True(db.HasCategory("Bin"));
        db.DeleteCategory(db.DeletedID);
        // Deleting the bin resets DeletedID to 0.
        Assert.Equal(0, db.DeletedID);
        db.DeleteCategory(work);
        Assert.Equal(new[] { "Logins", "Email" }, db.Categories.Select(c => c.Name));
        Assert.False(db.HasCategory("Job"));
        db.Close();
    }

    [Fact]
    public void RecordsAreAddedReadUpdatedMovedAndDeleted()
    {
        var db = NewVault();
        var mail = db.AddCategory("Mail", "", 0);
        // Category 0 keeps the record outside any category, and the last argument comes back as
        // PassfieldId.
        db.AddRecord(0, "loose", "l1", "e1", "p1", "u1", "a1", "uf", "pf");
        var loose = db.GetLastRecord();
        Assert.Equal(0, loose.DataId);
        Assert.Equal("pf", loose.PassfieldId);
        // Null field ids are accepted.
        db.AddRecord(mail, "filed", "l2", "e2", "p2", "u2", "a2", null, null);
        var filed = db.GetLastRecord();
        Assert.Equal(mail, filed.DataId);
        Assert.Equal("filed", db.GetRecord(filed.Id).Title);

        // This form sets the single column it names.
        db.UpdateRecord(loose.Id, "Login", "l1b");
        Assert.Equal("l1b", db.GetRecord(loose.Id).Login);
        db.UpdateRecord(loose.Id, "Loose", "L", "P", "E", "U", "A");
        var updated = db.GetRecord(loose.Id);
        // The six-value overload takes Title, Login, Password, Email, Url and About in that order.
        Assert.Equal("Loose|L|P|E|U|A", string.Join("|", updated.Title, updated.Login, updated.Password, updated.Email, updated.Url, updated.About));
        // While a read is under way, UpdateRecord takes a command of its own.
        db.BeginRecordRead();
        Assert.True(db.GetNextRecord());
        db.UpdateRecord(db.CurrentRecord.Id, "About", "during read");
        while (db.GetNextRecord()) { }
        Assert.Equal("during read", db.GetRecord(loose.Id).About);

        db.MoveRecord(loose.Id, mail);
        // Both the record count and the category count are 2 here.
        Assert.Equal(2, db.GetRecordCount(mail));
        Assert.Equal(2, db.GetCategoryCount(mail));
        db.BeginReadFromCategory(mail);
        var inMail = 0;
        while (db.GetNextFromCategory()) inMail++;
        Assert.Equal(2, inMail);
        // Moving to 0 takes the record out of Mail again.
        db.MoveRecord(loose.Id, 0);
        Assert.Equal(1, db.GetRecordCount(mail));

        // Records in the bin are left out of the listing; the read looks up each record's
        // category with IsDeleted while its reader is open.
        db.AddRecord(mail, "third", "", "", "", "", "", "", "");
        db.MoveRecordToBin(filed.Id);
        Assert.Equal(new[] { "Loose", "third" }, Titles(db));
        // The binned record still counts toward the total, and category 0 here counts all three
        // records, as the total does.
        Assert.Equal(3, db.GetTotalRecordCount());
        Assert.Equal(3, db.GetRecordCount(0));

        db.DeleteAllRecordsFromCategory(mail);
        Assert.Equal(0, db.GetRecordCount(mail));
        db.DeleteRecord(filed.Id);
        // A deleted id gives null rather than throwing.
        Assert.Null(db.GetRecord(filed.Id));
        db.DeleteAllRecords();
        Assert.Equal(0, db.GetTotalRecordCount());
        db.Close();
    }

    [Fact]
    public void ChangePasswordLocksOutTheOldPassword()
    {
        // The semicolon, equals sign and quotes check that a password with connection-string
        // characters still works after the change.
        const string newPassword = "n3w;pw='x'";
        var db = NewVault();
        db.AddRecord(0, "kept", "", "", "", "", "", "", "");
        // The new password comes first, then the old one.
        db.ChangePassword(newPassword, Password);
        db.Close();
        Assert.False(db.Open(Password));
        Assert.True(db.Open(newPassword));
        Assert.Equal(1, db.GetTotalRecordCount());
        db.Close();
    }

    [Fact]
    public void CloseAppendsTheRescueDataAndOpenRemovesIt()
    {
        // A long question makes the rescue data larger than 256 bytes, as asserted below.
        const string question = "What was the name of the street where you lived when you were ten years old, and what was the number of the house you lived in back then?";
        var db = NewVault();
        db.Question = question;
        var mail = db.AddCategory("Mail", "", 0);
        db.AddRecord(mail, "kept", "", "", "", "", "", "", "");
        db.AddRecord(0, "binned", "", "", "", "", "", "", "");
        db.MoveRecordToBin(db.GetLastRecord().Id);
        var bin = db.DeletedID;
        db.Close(false, true);
        string password, email, readQuestion, answer;
        // The returned length is the size of the rescue data, which Open later removes.
        var length = DatabaseDriver.ReadRescueData(out password, out email, out readQuestion, out answer, false);
        Assert.True(length > 256);
        Assert.Equal("me@example.com|" + question + "|Rex", string.Join("|", email, readQuestion, answer));
        var withRescue = new FileInfo(File1).Length;
        Assert.True(db.Open(Password));
        // Opening shrinks the file by exactly that many bytes.
        Assert.Equal(withRescue - length, new FileInfo(File1).Length);
        Assert.Equal("me@example.com", db.RescueEmail);
        Assert.Equal(2, db.GetTotalRecordCount());
        // The bin is found again by its name, and only its records are left out.
        Assert.Equal(bin, db.DeletedID);
        Assert.Equal(new[] { "kept" }, Titles(db));
        db.Close();
    }

    [Fact]
    public void DataToJsonExportsTheRecordsOfEveryCategoryInCryptoJsFormat()
    {
        var db = NewVault();
        var mail = db.AddCategory("Mail", "", 0);
        var bank = db.AddCategory("Bank", "", 0);
        db.AddRecord(mail, "m", "l", "e", "p", "u", "a", "", "");
        db.AddRecord(bank, "b", "l", "e", "p", "u", "a", "", "");
        // "hk" must be non-empty and "hl" holds the encrypted records.
        var export = JObject.Parse(db.DataToJson());
        db.Close();
        Assert.False(string.IsNullOrEmpty((string)export["hk"]));
        // openssl reads the OpenSSL/CryptoJS passphrase format on its own.
        var info = new ProcessStartInfo("openssl", "enc -d -aes-256-cbc -md md5 -a -A -pass pass:" + Crypto.CryptoJsPassphrase)
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        using (var openssl = Process.Start(info))
        {
            openssl.StandardInput.Write((string)export["hl"]);
            // Closing input tells openssl that the data is complete so it can finish.
            openssl.StandardInput.Close();
            // Output is read before WaitForExit so that a full pipe cannot block openssl.
            var records = JArray.Parse(openssl.StandardOutput.ReadToEnd());
            openssl.WaitForExit();
            // Records from both categories come out of the export.
            Assert.Equal(new[] { "b", "m" }, records.Select(r => (string)r["Title"]).OrderBy(t => t));
        }
    }
}
