/*
 * A short caller of the three parts: the machine id, the back-office config, a privacy scan with
 * its report, and one record added to the password vault. Usage: Example.exe <vault password>
 */
using System;
using System.IO;
using System.Linq;
using Alvolia;
using Alvolia.Manager;
using Setup;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono Example.exe <vault password>");
            return 2;
        }

        Console.WriteLine("MachineId: " + FingerPrint.MachineId);

        var config = new Backoffice("example").RemoteConfig();
        Console.WriteLine("Buylink: " + config.Buylink);
        Console.WriteLine("Support: " + config.Support);
        Console.WriteLine("WillExpireInDays: " + config.WillExpireInDays);

        var engine = new PrivacyEngine();
        foreach (var scanner in engine.LocalScanners.Concat(engine.ImHistScanners))
        {
            scanner.Scan();
            Console.WriteLine("{0}: {1}", scanner, scanner.CountString);
        }
        var report = new ScanReport();
        report.Save(engine);
        Console.WriteLine("TotalSum: " + report.TotalSum);

        // A new vault is opened with isNew and gets its rescue data; an existing one reads it back.
        Directory.CreateDirectory(DatabaseDriver.LocalAppData);
        var vault = new DatabaseDriver(new[] { "General" }, "Bin", "Deleted items");
        var isNew = !File.Exists(DatabaseDriver.DatabaseFile);
        if (isNew && !DatabaseDriver.CreateDatabase(args[0]))
        {
            Console.WriteLine("Vault: could not be created");
            return 1;
        }
        if (!vault.Open(DatabaseDriver.DatabaseFile, args[0], "you@example.com", isNew))
        {
            Console.WriteLine("Vault: wrong password");
            return 1;
        }
        if (isNew)
        {
            vault.Question = "First pet?";
            vault.Answer = "Rex";
        }
        vault.AddRecord(0, "example", "user", "user@example.com", "secret", "https://example.com", "", "", "");
        Console.WriteLine("Vault records: " + vault.GetTotalRecordCount());
        vault.Close();
        return 0;
    }
}
