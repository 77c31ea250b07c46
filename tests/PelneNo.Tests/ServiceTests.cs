/*
 * Tests the reading service's jobs end to end. The constructor empties SuccessMachines, so each
 * test starts without stored readings. The cycle test checks the lines appended to readings.log.
 * The other tests set ActiveMachines or call UpdateMachines, then read SuccessMachines back as
 * JSON. Describe turns each reading into one string so whole machines can be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using PelneNoService;
using PelneNoService.Properties;

/// <summary>
/// The service's jobs, against the stand-ins that run.sh starts; PELNENO_RUN is the folder of the
/// server's data file and readings.log.
/// </summary>
public class ServiceTests
{
    const string Colour = "1 0 Acme ColorPrint 500 AC500-0001 00-1A-2B-3C-4D-5E 127.0.0.5 75 30 100 5 12345 23456 345 public 161";
    const string Mono = "2 0 Betamark MonoJet 20 BM20-0002 0A-1B-2C-3D-4E-5F 127.0.0.6 0 0 0 55 0 1234 56 public 161";

    public ServiceTests()
    {
        // xUnit creates a new instance for each test, so this reset runs before every test.
        Settings.Default.SuccessMachines = "";
    }

    static string Describe(ReadingMachine m)
    {
        // The field order here must match the expected strings. Model names contain spaces, so
        // these strings are only for comparison, never for splitting.
        return string.Join(" ", m.ID, m.Rented_by_partner, m.Manufacturer, m.Model, m.Serial_number, m.MAC_address, m.IP_address, m.CyanStatus, m.MagentaStatus, m.YellowStatus, m.BlackStatus, m.PrintCopyColorStatus, m.PrintCopyBwStatus, m.ScanStatus, m.Community, m.Port);
    }

    static IList<ReadingMachine> Readings()
    {
        // Deserializing the empty setting gives null, which becomes an empty list.
        return JsonConvert.DeserializeObject<IList<ReadingMachine>>(Settings.Default.SuccessMachines) ?? new List<ReadingMachine>();
    }

    /// <summary>
    /// Alice's colour printer as the service sign-in gives it, with another MAC or address.
    /// </summary>
    static Machine ColourMachine(string mac, string ip)
    {
        // Copies the first oidCollection entry, then overrides the identity and SNMP fields.
        Machine machine = ((JObject)ClientTests.Data["oidCollection"][0]).ToObject<Machine>();
        machine.ID = "1";
        machine.Rented_by_partner = "0";
        machine.MAC_address = mac;
        machine.IP_address = ip;
        machine.CommunitySNMP = "public";
        machine.PortSNMP = 161;
        return machine;
    }

    [Fact]
    public void CyclePostsReadingsOfBothPrinters()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PelneNo"))
        {
            key.SetValue("UUID", "7d3f5b2a-1c4e-4f8a-9b6d-2e0a1c3b5d7f");
        }
        string log = Path.Combine(Environment.GetEnvironmentVariable("PELNENO_RUN"), "readings.log");
        // Lines already in the log are counted, so only lines this cycle appends are parsed.
        int before = File.ReadAllLines(log).Length;

        ReadingsService.Cycle();

        IEnumerable<ReadingMachine> posted = File.ReadAllLines(log).Skip(before).Select(JsonConvert.DeserializeObject<ReadingMachine>);
        // Posting order isn't fixed, so both sides are sorted; "1 …" sorts before "2 …", matching
        // Colour then Mono.
        Assert.Equal(new[] { Colour, Mono }, posted.Select(Describe).OrderBy(d => d));
        Assert.Equal("", Settings.Default.SuccessMachines);
        Assert.Equal(1, Settings.Default.ReadingsInterval);
    }

    [Fact]
    public void MachineWithAnotherMacGivesNoReading()
    {
        // This MAC differs from the colour printer's only in its last byte (5F instead of 5E).
        Settings.Default.ActiveMachines = JsonConvert.SerializeObject(new[] { ColourMachine("00-1A-2B-3C-4D-5F", "127.0.0.5") });

        StartScanProcess.Scan();

        Assert.Empty(Readings());
    }

    [Fact]
    public void MalformedMacIsSkipped()
    {
        Settings.Default.ActiveMachines = JsonConvert.SerializeObject(new[] { ColourMachine("00:1A:2B:3C:4D:5E", "127.0.0.5"), ColourMachine("00-1a-2b-3c-4d-5e", "127.0.0.5") });

        StartScanProcess.Scan();

        // The lowercase hyphenated MAC is kept exactly as given, while the colon form yields no
        // reading.
        Assert.Equal(new[] { "00-1a-2b-3c-4d-5e" }, Readings().Select(m => m.MAC_address));
    }

    [Fact]
    public void UpdateMachinesKeepsEarlierReadings()
    {
        StartScanProcess.UpdateMachines(new dynamic[] { "7", "1", "Acme", "ColorPrint 500", "S1", "00-1A-2B-3C-4D-5E", "127.0.0.5", "public", 161 }, new[] { 1, 2, 3, 4, 5, 6, 7 });
        // The seven readings map in order onto cyan through scan. The non-numeric ID "x" is
        // expected back as 0, and the first call's reading must remain.
        StartScanProcess.UpdateMachines(new dynamic[] { "x", "0", "Betamark", "MonoJet 20", "S2", "0A-1B-2C-3D-4E-5F", "127.0.0.6", "private", 1161 }, new[] { 0, 0, 0, 9, 0, 8, 1 });

        Assert.Equal(new[]
        {
            "7 1 Acme ColorPrint 500 S1 00-1A-2B-3C-4D-5E 127.0.0.5 1 2 3 4 5 6 7 public 161",
            "0 0 Betamark MonoJet 20 S2 0A-1B-2C-3D-4E-5F 127.0.0.6 0 0 0 9 0 8 1 private 1161"
        }, Readings().Select(Describe));
    }
}
