/*
 * Drives the client's sweep, OID reading, sign-in and machine add/remove jobs end to end, and
 * checks what they leave in Settings.Default, the registry and the server's answers. All tests
 * share Settings.Default, the HKCU key and the server's data file, so the assembly turns off
 * parallel runs and the constructor resets the scan, error and login settings before each test.
 * Background jobs go through ServerProcess.StartWorker, and RunWorker blocks until the completion
 * callback fires. Scan results are read back as JSON and compared as the space-joined strings that
 * Describe builds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using PelneNo;
using PelneNo.Properties;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The client's jobs, against the server stand-in on 127.0.0.1:5080 and the printer stand-ins on
/// 127.0.0.5 (colour) and 127.0.0.6 (mono) that run.sh starts.
/// </summary>
public class ClientTests
{
    public static readonly JObject Data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
    /// <summary>
    /// These are the expected Describe strings, with fields in Describe's order. Model names
    /// contain a space, so for Colour the model is "ColorPrint 500", Color is 1, the four ink
    /// levels are 75, 30, 100 and 5, and the three counts are 12345, 23456 and 345. Mono has Color
    /// 0 and only black ink, at 55.
    /// </summary>
    const string Colour = "1 Acme 1 ColorPrint 500 1 00-1A-2B-3C-4D-5E 127.0.0.5 75 30 100 5 12345 23456 345";
    const string Mono = "1 Betamark 2 MonoJet 20 0 0A-1B-2C-3D-4E-5F 127.0.0.6 0 0 0 55 0 1234 56";

    public ClientTests()
    {
        // The sweep covers 127.0.0.1-255 only.
        Settings.Default.DefaultGateway = new StringCollection { "127.0.0.1" };
        Settings.Default.OIDs = Data["oidCollection"].ToString();
        // ServerDownReportsError repoints this from 5080 to 5081.
        Settings.Default.GetSettingsURL = "http://127.0.0.1:5080/settings";
        Settings.Default.FoundMachines = "";
        Settings.Default.FoundMachinesCount = 0;
        Settings.Default.ActiveMachines = "";
        Settings.Default.Progress = 0;
        Settings.Default.Error = "";
        Settings.Default.UnknownUser = false;
        Settings.Default.ActionAll = false;
        Settings.Default.ClientID = 0;
    }

    /// <summary>
    /// Blocks for up to 120000 ms until the completion callback sets the event. The test fails on a
    /// timeout or if the job ended with an exception. e.Error is stored before Set, so it is
    /// already in place when WaitOne returns.
    /// </summary>
    static void RunWorker(DoWorkEventHandler work)
    {
        using (ManualResetEvent done = new ManualResetEvent(false))
        {
            Exception error = null;
            ServerProcess.StartWorker(work, (s, e) => { error = e.Error; done.Set(); });
            Assert.True(done.WaitOne(120000));
            Assert.Null(error);
        }
    }

    static IList<NewMachine> Found()
    {
        // The fallback turns a null deserialization result into an empty list, so the assertions
        // compare against no machines instead of failing on null.
        return JsonConvert.DeserializeObject<IList<NewMachine>>(Settings.Default.FoundMachines) ?? new List<NewMachine>();
    }

    static string Describe(NewMachine m)
    {
        return string.Join(" ", m.Status, m.Manufacturer, m.ModelID, m.Model, m.Color, m.MAC_address, m.IP_address, m.CyanStatus, m.MagentaStatus, m.YellowStatus, m.BlackStatus, m.PrintCopyColorStatus, m.PrintCopyBwStatus, m.ScanStatus);
    }

    static void Sweep()
    {
        RunWorker((s, e) => ARP_scan.Start_Scan("automatic", (BackgroundWorker)s));
    }

    /// <summary>
    /// Both steps must succeed, in this order: GetSettings first, then SilentLogin with the stored
    /// email and password, as WrongPasswordStoresNothing also does.
    /// </summary>
    static void SignIn(string email, string password)
    {
        Settings.Default.Email = email;
        ServerProcess.StorePassword(password);
        Assert.True(ServerProcess.GetSettings());
        Assert.True(ServerProcess.SilentLogin());
    }

    static IList<Machine> Recent()
    {
        // Unlike Found, this has no null fallback. The constructor does not reset RecentMachines,
        // so this is only called after a sign-in or an add has filled it.
        return JsonConvert.DeserializeObject<IList<Machine>>(Settings.Default.RecentMachines);
    }

    [Fact]
    public void EmailRule()
    {
        Assert.True("jan.kowalski@example.com".IsValidEmailAddress());
        Assert.False("jan.kowalski@example".IsValidEmailAddress());
    }

    [Fact]
    public void SweepFindsBothPrinters()
    {
        Sweep();

        // Sorting makes the check independent of the order in which the printers answer. "1 Acme"
        // sorts before "1 Betamark", so Colour comes first.
        Assert.Equal(new[] { Colour, Mono }, Found().Select(Describe).OrderBy(d => d));
        Assert.Equal(2, Settings.Default.FoundMachinesCount);
    }

    [Fact]
    public void CancelledSweepSavesNothingMore()
    {
        using (ManualResetEvent done = new ManualResetEvent(false))
        {
            BackgroundWorker worker = ServerProcess.StartWorker((s, e) => ARP_scan.Start_Scan("automatic", (BackgroundWorker)s), (s, e) => done.Set());
            // Waiting up to a minute for the first found printer makes the cancel land while the
            // sweep is still running.
            Assert.True(SpinWait.SpinUntil(() => Settings.Default.FoundMachinesCount > 0, 60000));

            // As Page_LoadingAutoScan's Cancel: the previous scan's results come back, then the
            // worker is cancelled.
            string restored = JsonConvert.SerializeObject(new[] { new NewMachine { Status = "1", IP_address = "127.0.0.9" } });
            Settings.Default.FoundMachines = restored;
            Settings.Default.FoundMachinesCount = 1;
            worker.CancelAsync();
            Assert.True(done.WaitOne(120000));

            Assert.Equal(restored, Settings.Default.FoundMachines);
            Assert.Equal(1, Settings.Default.FoundMachinesCount);
        }
    }

    [Fact]
    public void SweepGivesStatus3ToActiveMachine()
    {
        // The mono printer's MAC is given in lower case. The expected status 3 for it, built below
        // as "3" + Mono.Substring(1), means the match against active machines ignores case. The
        // colour printer is not active and keeps status 1.
        Settings.Default.ActiveMachines = "[{\"ID\":2,\"MAC_address\":\"0a-1b-2c-3d-4e-5f\"}]";

        Sweep();

        Assert.Equal(new[] { Colour, "3" + Mono.Substring(1) }, Found().Select(Describe).OrderBy(d => d));
    }

    [Fact]
    public void CollectionRules()
    {
        // A model that does not match saves nothing; a matched one with an OID that does not
        // answer is saved with status -2.
        JArray collections = (JArray)Data["oidCollection"];
        JObject other = (JObject)collections[0].DeepClone();
        other["Model_OID_value"] = "LaserMaster";
        JObject missing = (JObject)collections[0].DeepClone();
        missing["Scan_count_OID"] = "1.3.6.1.4.1.59999.1.1.9";
        Settings.Default.OIDs = new JArray(other, missing).ToString();

        RunWorker((s, e) => StartScanProcess.AutomaticScan("127.0.0.5", (BackgroundWorker)s));

        // Colour.Substring(1, Colour.Length - 4) drops the leading "1" and the trailing "345" but
        // keeps the space before it. So the only expected entry is Colour with status -2 and scan
        // count 0, and the unmatched collection adds nothing.
        Assert.Equal(new[] { "-2" + Colour.Substring(1, Colour.Length - 4) + "0" }, Found().Select(Describe));
    }

    [Fact]
    public void RescanReadsOnlyUnfinishedEntries()
    {
        Settings.Default.FoundMachines = JsonConvert.SerializeObject(new[]
        {
            new NewMachine { Status = "-2", Manufacturer = "Acme", IP_address = "127.0.0.5" },
            new NewMachine { Status = "0", Manufacturer = "Betamark", IP_address = "127.0.0.6" },
            new NewMachine { Status = "1", Manufacturer = "Acme", IP_address = "127.0.0.7" },
            new NewMachine { Status = "3", Manufacturer = "Betamark", IP_address = "127.0.0.8" },
            new NewMachine { Status = "-2", Manufacturer = "Acme", IP_address = "127.0.0.9", CyanStatus = 9 }
        });

        // As Page_Main's rescan: ManualScan, then FinishManualScan.
        RunWorker((s, e) => ARP_scan.Start_Scan("manual", (BackgroundWorker)s));
        RunWorker((s, e) => StartScanProcess.UpdateErrorFoundMachines((BackgroundWorker)s));

        Assert.Equal(new[] { Colour, Mono, "1 Acme 0    127.0.0.7 0 0 0 0 0 0 0", "3 Betamark 0    127.0.0.8 0 0 0 0 0 0 0", "0 Acme 0    127.0.0.9 0 0 0 0 0 0 0" }, Found().Select(Describe));
    }

    [Fact]
    public void SignInStoresUuidAndSettings()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PelneNo", false);

        SignIn("alice@example.com", "alice-pass");

        Assert.Equal("7d3f5b2a-1c4e-4f8a-9b6d-2e0a1c3b5d7f", Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PelneNo").GetValue("UUID"));
        Assert.Equal(1, Settings.Default.ClientID);
        Assert.Equal(new[] { "Poland", "Germany", "Czechia" }, JsonConvert.DeserializeObject<string[]>(Settings.Default.Countries));
        Assert.Equal(new[] { 1, 2 }, JsonConvert.DeserializeObject<IList<OIDCollection>>(Settings.Default.OIDs).Select(c => c.ID));
        Assert.Equal(new[] { "00-1A-2B-3C-4D-5E", "0A-1B-2C-3D-4E-5F" }, Recent().Select(m => m.MAC_address));
        Assert.Equal(Settings.Default.RecentMachines, Settings.Default.ActiveMachines);
        Assert.Equal("http://127.0.0.1:5080/insertMachines", Settings.Default.InsertMachinesURL);
    }

    [Fact]
    public void WrongPasswordStoresNothing()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PelneNo", false);
        Settings.Default.Email = "alice@example.com";
        ServerProcess.StorePassword("bob-pass");

        Assert.True(ServerProcess.GetSettings());
        Assert.False(ServerProcess.SilentLogin());

        // A refused login is expected to set UnknownUser with no error text. This differs from an
        // unreachable server, which ServerDownReportsError expects as err_internal without
        // UnknownUser.
        Assert.True(Settings.Default.UnknownUser);
        Assert.Equal("", Settings.Default.Error);
        Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PelneNo"));
        Assert.Equal(0, Settings.Default.ClientID);
    }

    [Fact]
    public void ServerDownReportsError()
    {
        // Nothing listens on 5081, so the settings call cannot connect.
        Settings.Default.GetSettingsURL = "http://127.0.0.1:5081/settings";

        Assert.False(ServerProcess.GetSettings());

        Assert.Equal("err_internal", Settings.Default.Error);
        Assert.False(Settings.Default.UnknownUser);
    }

    [Fact]
    public void AddMachinesRegistersThoseNotSkipped()
    {
        SignIn("bob@example.com", "bob-pass");
        Settings.Default.FoundMachines = "[{\"Status\":\"-2\"},{\"Status\":\"3\"}]";
        Assert.False(StartScanProcess.ValidateMachines());
        Settings.Default.FoundMachines = JsonConvert.SerializeObject(new[]
        {
            new NewMachine { Status = "1", Manufacturer = "Acme", ModelID = 1, MAC_address = "00-00-00-00-01-01", IP_address = "127.0.0.5" },
            new NewMachine { Status = "-2", Manufacturer = "Acme", ModelID = 1, MAC_address = "00-00-00-00-01-02", IP_address = "127.0.0.7" },
            new NewMachine { Status = "1", Manufacturer = "Betamark", ModelID = 2, MAC_address = "00-00-00-00-01-03", IP_address = "127.0.0.6" }
        });

        Assert.True(StartScanProcess.ValidateMachines());
        IList<ValidatedMachine> validated = JsonConvert.DeserializeObject<IList<ValidatedMachine>>(Settings.Default.ValidatedMachines);
        Assert.Equal(new[] { "00-00-00-00-01-01", "00-00-00-00-01-03" }, validated.Select(m => m.MAC_address));
        Assert.Equal(2, Settings.Default.ValidatedMachinesCount);
        // The second validated entry is marked Skipped and the list is written back, so
        // AddMachines should register only 00-00-00-00-01-01.
        validated[1].Skipped = true;
        Settings.Default.ValidatedMachines = JsonConvert.SerializeObject(validated);

        ServerProcess.AddMachines();

        Assert.Contains(Recent(), m => m.MAC_address == "00-00-00-00-01-01");
        Assert.DoesNotContain(Recent(), m => m.MAC_address == "00-00-00-00-01-03");
        Assert.Equal(Settings.Default.RecentMachines, Settings.Default.ActiveMachines);
        // The registered entry is expected to turn to status 3. The -2 entry and the skipped
        // status-1 entry keep their statuses.
        Assert.Equal(new[] { "3", "-2", "1" }, Found().Select(m => m.Status));
    }

    [Fact]
    public void RemoveOneMachineThenAll()
    {
        SignIn("bob@example.com", "bob-pass");
        Settings.Default.ValidatedMachines = JsonConvert.SerializeObject(new[]
        {
            new ValidatedMachine { ClientID = 2, Manufacturer = "Acme", ModelID = 1, MAC_address = "00-00-00-00-02-01", IP_address = "127.0.0.5" },
            new ValidatedMachine { ClientID = 2, Manufacturer = "Betamark", ModelID = 2, MAC_address = "00-00-00-00-02-02", IP_address = "127.0.0.6" }
        });
        ServerProcess.AddMachines();
        int count = Recent().Count;

        Settings.Default.MachineID = Recent().First(m => m.MAC_address == "00-00-00-00-02-01").ID.ToString();
        ServerProcess.RemoveMachine();

        Assert.Equal(count - 1, Recent().Count);
        Assert.DoesNotContain(Recent(), m => m.MAC_address == "00-00-00-00-02-01");
        // Signing in again reloads the list from the server, which shows the removal reached the
        // server and not only the local copy.
        SignIn("bob@example.com", "bob-pass");
        Assert.Equal(count - 1, Recent().Count);

        // With ActionAll set, RemoveMachine is expected to remove every machine of the company and
        // clear the flag.
        Settings.Default.ActionAll = true;
        ServerProcess.RemoveMachine();

        Assert.Empty(Recent());
        Assert.False(Settings.Default.ActionAll);
        SignIn("bob@example.com", "bob-pass");
        Assert.Empty(Recent());
    }
}
