/*
 * Covers the setup side: command-line parsing, the remote configuration fetched over HTTP and
 * saved to a file in the documents folder, link query merging, reply text parsing, the machine id
 * cached in the registry, and skin colour defaults. The facts that talk to the back office first
 * assign the static LabelSetup.BackofficeLink and then call RemoteConfig on a new Backoffice, so
 * each fact depends on the link it set. TrialSaveConfigParams works on the reply that the
 * preceding RemoteConfig got, so the trial fact keeps that order. Facts that delete ConfigFile or
 * registry keys change state that later reads see.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DalleTec.UI;
using Microsoft.Win32;
using Setup;
using Xunit;

public class SetupTests
{
    // The stand-ins that test.sh starts: stubs/backoffice/server.py, the second one with trial.txt.
    const string MainLink = "http://127.0.0.1:18018/";
    const string TrialLink = "http://127.0.0.1:18019/";
    /// <summary>
    /// The facts use this link to make the request fail; they expect the defaults back and no
    /// config file.
    /// </summary>
    const string DeadLink = "http://127.0.0.1:9/";

    /// <summary>
    /// RemoteConfig writes the reply here and Helper.ReadConfigParams reads it back, so deleting it
    /// first shows whether a fact saved anything.
    /// </summary>
    static string ConfigFile { get { return Path.Combine(Helper.DocumentsFolder, "LabelConfig.xml"); } }

    [Fact]
    public void CommandArgumentsSetTheirFields()
    {
        // Traced by the asserts: "+\"5\"" after /password gives DelayPage with 5 minutes,
        // "+\"30\"" after /dl gives 30, and "+a=1-b=2" after /v becomes "?a=1&b=2", with each dash
        // turned into an ampersand and a question mark put in front.
        var args = new CommandArguments(new[] { "/password=+\"5\"", "/dl=+\"30\"", "/v=+a=1-b=2", "/noinstallpass", "/nouninstallpass" });
        Assert.True(args.DelayPage && args.DelaySoftware && args.CancelInstallPage && args.CancelUninstallPage && args.ArgumentsExists);
        Assert.Equal(5, args.DelayPageMinutes);
        Assert.Equal(30, args.DelaySoftwareMinutes);
        Assert.Equal("?a=1&b=2", args.Vars);
        // A bare word and /dl=30 without the plus and quotes leave ArgumentsExists false.
        Assert.False(new CommandArguments(new[] { "x", "/dl=30" }).ArgumentsExists);
        // /v=a lacks the plus form, and the fact expects Vars to stay null and the later
        // /noinstallpass to be ignored too.
        var stopped = new CommandArguments(new[] { "/v=a", "/noinstallpass" });
        Assert.Null(stopped.Vars);
        Assert.False(stopped.CancelInstallPage);
    }

    [Fact]
    public void RemoteConfigFillsAndSavesTheReply()
    {
        File.Delete(ConfigFile);
        LabelSetup.BackofficeLink = MainLink;
        var config = new Backoffice("key").RemoteConfig();
        // The expected links go through FormatLink with whatever the runner's own command line
        // holds, so the fact holds for any arguments.
        var vars = Helper.ReadCommandLineArguments();
        // The culture is appended as lang, and "en-US" is used when MyCultureInfo returns null.
        Assert.Equal(Backoffice.FormatLink(vars, "http://127.0.0.1:18018/buy?p=4018&lang=" + (Helper.MyCultureInfo() ?? "en-US")), config.Buylink);
        Assert.Equal(Backoffice.FormatLink(vars, "http://127.0.0.1:18018/renew?p=4018"), config.Buyrenew);
        // Unlike the buy links, Bannerlinkfix comes back as sent, with no query merged in.
        Assert.Equal("http://127.0.0.1:18018/fix", config.Bannerlinkfix);
        Assert.Equal(5, config.SplashTime);
        Assert.True(config.ShowSplash && config.PushUpdate && !config.ForceUpdate);
        Assert.Equal("+1 555 0100", config.PhoneNum);
        Assert.Equal("http://127.0.0.1:18018/popup", config.ForcePopupLink);
        Assert.Equal(30, config.PushPopupTime);
        Assert.Equal(42, config.WillExpireInDays);
        var saved = new LabelConfig();
        // Reading the file back shows that RemoteConfig saved the same values it returned.
        Helper.ReadConfigParams(ref saved);
        Assert.Equal(config.Buylink, saved.Buylink);
        Assert.Equal(42, saved.WillExpireInDays);
    }

    [Fact]
    public void RemoteConfigWithNothingListeningSavesNothing()
    {
        File.Delete(ConfigFile);
        LabelSetup.BackofficeLink = DeadLink;
        var config = new Backoffice("key").RemoteConfig();
        // With no reply the config keeps its defaults: 1000 days to expiry and no buy link.
        Assert.Equal(1000, config.WillExpireInDays);
        Assert.Null(config.Buylink);
        Assert.False(File.Exists(ConfigFile));
    }

    [Fact]
    public void RemoteConfigWithCallbackReturnsTheSavedConfigFirst()
    {
        // A saved config must exist so that RemoteConfig with a callback has something to return
        // at once.
        Helper.SaveConfigParams(new LabelConfig { Buylink = "saved" });
        // Port 0 lets the system choose a free port; the fact acts as the server itself, so it
        // decides when the reply is sent.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        LabelSetup.BackofficeLink = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        var called = new ManualResetEvent(false);
        var callbackThread = 0;
        // This overload returns before any reply arrives and runs the callback once the reply has
        // been applied.
        var config = new Backoffice("key").RemoteConfig((c, b) => { callbackThread = Thread.CurrentThread.ManagedThreadId; called.Set(); });
        // The request is held until the saved value has been seen.
        Assert.Equal("saved", config.Buylink);
        using (var client = listener.AcceptTcpClient())
        {
            var stream = client.GetStream();
            // The whole request is read before the reply, so closing leaves nothing unread.
            var buffer = new byte[8192];
            var request = new StringBuilder();
            int end;
            // Reads until the blank line that ends the headers is found and the body has reached
            // Content-Length; for headers ending at index 100 with length 20, reading goes on
            // until at least 124 characters are held.
            do request.Append(Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
            while ((end = request.ToString().IndexOf("\r\n\r\n")) < 0
                   || request.Length < end + 4 + int.Parse(Regex.Match(request.ToString(), @"Content-Length: (\d+)", RegexOptions.IgnoreCase).Groups[1].Value));
            // The request body carries the key between pipes.
            Assert.Contains("|key|", request.ToString());
            // The 13-byte body "fresh|||about" puts Buylink in the first pipe-separated field and
            // Aboutus in the fourth.
            var reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 13\r\n\r\nfresh|||about");
            stream.Write(reply, 0, reply.Length);
            // Waits up to 20 seconds for the callback.
            Assert.True(called.WaitOne(20000));
        }
        listener.Stop();
        // The object returned earlier is updated in place once the reply arrives.
        Assert.Equal("fresh", config.Buylink);
        Assert.Equal("about", config.Aboutus);
        // The callback ran on a thread other than the test's.
        Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, callbackThread);
    }

    [Fact]
    public void TrialSaveConfigParamsReadsTheTrialReply()
    {
        LabelSetup.BackofficeLink = TrialLink;
        var backoffice = new Backoffice("key");
        // TrialSaveConfigParams reads the reply this call fetched, so it has to come first.
        backoffice.RemoteConfig();
        LabelConfig seen = null;
        backoffice.TrialSaveConfigParams(new Action<LabelConfig>(c => seen = c));
        Assert.True(seen.TrialEnabled);
        Assert.Equal(14, seen.TrialWillLastDays);
        Assert.Equal(2, seen.TrialDelay);

        // The main reply has more than 7 fields: nothing changes and no callback runs.
        LabelSetup.BackofficeLink = MainLink;
        backoffice = new Backoffice("key");
        var kept = backoffice.RemoteConfig();
        kept.TrialWillLastDays = 99;
        seen = null;
        backoffice.TrialSaveConfigParams(new Action<LabelConfig>(c => seen = c));
        Assert.Null(seen);
        Assert.Equal(99, kept.TrialWillLastDays);

        // With no reply, TrialSaveConfigParams with a null callback overwrites the 99 with the
        // defaults: enabled, 7 days, delay 0.
        LabelSetup.BackofficeLink = DeadLink;
        backoffice = new Backoffice("key");
        var config = backoffice.RemoteConfig();
        config.TrialWillLastDays = 99;
        backoffice.TrialSaveConfigParams(null);
        Assert.True(config.TrialEnabled);
        Assert.Equal(7, config.TrialWillLastDays);
        Assert.Equal(0, config.TrialDelay);
    }

    [Fact]
    public void FormatLinkAppendsTheQuery()
    {
        // The vars' query is appended to a bare link as it is.
        Assert.Equal("x?a=1", Backoffice.FormatLink("?a=1", "x"));
        // A trailing question mark on the link is not doubled.
        Assert.Equal("x?a=1", Backoffice.FormatLink("?a=1", "x?"));
        // When the link already has a query, the vars' leading "?" becomes "&".
        Assert.Equal("x?p=2&a=1", Backoffice.FormatLink("?a=1", "x?p=2"));
        // Null vars leave the link unchanged.
        Assert.Equal("x", Backoffice.FormatLink(null, "x"));
    }

    [Fact]
    public void LabelConfigParsesTheReplyText()
    {
        var config = new LabelConfig();
        // Only "1" and "True" count as true; "yes" and null are false, and text that is not a
        // number gives 0.
        Assert.True(config.ToBool("1") && config.ToBool("True"));
        Assert.False(config.ToBool("yes") || config.ToBool(null));
        Assert.Equal(0, config.ToInt("x"));
    }

    [Fact]
    public void MachineIdComputesAndCachesTheHardwareStrings()
    {
        const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Security\";
        // Removing the cache key makes the first MachineId read compute the values from WMI; false
        // keeps a missing key from throwing.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Security", false);
        var cpu = new System.Management.ManagementClass("Win32_Processor").GetInstances()[0];
        // Expected CPU text: Name, or Manufacturer when Name is null, followed by MaxClockSpeed;
        // when both are empty it becomes "UnknownCpu".
        var expectedCpu = string.Concat(cpu["Name"] ?? cpu["Manufacturer"], cpu["MaxClockSpeed"]);
        if (expectedCpu == string.Empty) expectedCpu = "UnknownCpu";
        Assert.StartsWith("RSTY-lsma-opqwrst|" + expectedCpu + "|", FingerPrint.MachineId);
        // The computed value is cached under "cpu".
        Assert.Equal(expectedCpu, Registry.GetValue(key, "cpu", null));

        // Once all four values are cached, MachineId joins them with pipes in the order cpu,
        // shortstring, version, var, with no hardware query.
        Registry.SetValue(key, "cpu", "c1");
        Registry.SetValue(key, "shortstring", "b1");
        Registry.SetValue(key, "version", "d1");
        Registry.SetValue(key, "var", "m1");
        Assert.Equal("RSTY-lsma-opqwrst|c1|b1|d1|m1", FingerPrint.MachineId);
    }

    [Fact]
    public void SkinInitialisesUnderMono()
    {
        // After static initialisation, these pairs of skin members are expected to hold the same
        // colour, and the crypted-text colour is a SolidBrush.
        Assert.Equal(Skin.List.GridColor, Skin.List.ColorGridColorHorizontal);
        Assert.Equal(Skin.RegisterButtonColor.ToArgb(), Skin.OverlayPart2AndNeedLicense.ToArgb());
        Assert.IsType<SolidBrush>(Skin.LabelCtpColor.ColorRedCryptedText);
        Assert.Equal(Skin.GlobalTextColor, Skin.Calendar.DayDateColor);
    }
}
