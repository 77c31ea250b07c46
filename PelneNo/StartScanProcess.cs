/*
 * Takes each host from the sweep or the rescan and runs SNMP_Get.SNMP_initial once for every OID
 * collection that applies to it. All stored state lives as JSON strings in Settings.Default,
 * mainly FoundMachines. Each method that changes FoundMachines parses it, builds a new list and
 * serializes the whole list back. Entries move through string status codes: status "1" entries
 * become ValidatedMachines for the walk-through, and status "-2" entries are reset to "0" so the
 * manual scan probes them again.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PelneNo.Properties;

namespace PelneNo
{
    class StartScanProcess
    {
        /// <summary>
        /// Tries every stored OID collection, since the manufacturer is not yet known, and passes
        /// null for the third argument of SNMP_initial.
        /// </summary>
        public static void AutomaticScan(string ip_address, BackgroundWorker bw)
        {
            IList<OIDCollection> OIDCollections = JsonConvert.DeserializeObject<IList<OIDCollection>>(Settings.Default.OIDs);

            for (int i = 0; i < OIDCollections.Count; i++)
            {
                SNMP_Get.SNMP_initial("automatic", ip_address, null, OIDCollections[i], bw);
            }
        }
        /// <summary>
        /// Uses only collections whose manufacturer matches the saved one, ignoring case. If none
        /// match, nothing is queried.
        /// </summary>
        public static void ManualScan(string ip_address, string manufacturer, BackgroundWorker bw)
        {
            IList<OIDCollection> OIDCollections = JsonConvert.DeserializeObject<IList<OIDCollection>>(Settings.Default.OIDs);

            for (int i = 0; i < OIDCollections.Count; i++)
            {
                if (OIDCollections[i].Manufacturer.ToUpper() == manufacturer.ToUpper())
                {
                    SNMP_Get.SNMP_initial("manual", ip_address, null, OIDCollections[i], bw);
                }
            }
        }
        /// <summary>
        /// On a static method, Synchronized locks the type. Parallel sweep threads therefore run
        /// this read, append and write of FoundMachines one at a time, so no entry is lost.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SaveToFoundMachines(object[] describers, int[] counters, BackgroundWorker bw)
        {
            // describers holds, in order: status, manufacturer, model ID, model, color, MAC and
            // IP. counters holds cyan, magenta, yellow, black, color print/copy, black-and-white
            // print/copy and scan. Community and port come from the current settings.
            NewMachine newMachine = new NewMachine
            {
                Status = (dynamic)describers[0],
                Manufacturer = (dynamic)describers[1],
                ModelID = (dynamic)describers[2],
                Model = (dynamic)describers[3],
                Color = (dynamic)describers[4],
                MAC_address = (dynamic)describers[5],
                IP_address = (dynamic)describers[6],
                CyanStatus = counters[0],
                MagentaStatus = counters[1],
                YellowStatus = counters[2],
                BlackStatus = counters[3],
                PrintCopyColorStatus = counters[4],
                PrintCopyBwStatus = counters[5],
                ScanStatus = counters[6],
                Community = Settings.Default.CommunitySNMP,
                Port = Settings.Default.PortSNMP,
                Skipped = false
            };

            IList<NewMachine> FoundMachines = new List<NewMachine>();

            if (Settings.Default.FoundMachines != "")
            {
                IList<NewMachine> FoundMachines_Loop = JsonConvert.DeserializeObject<IList<NewMachine>>(Settings.Default.FoundMachines);

                for (int i = 0; i < FoundMachines_Loop.Count; i++)
                {
                    FoundMachines.Add(FoundMachines_Loop[i]);
                }
            }
            else
            {
                JsonConvert.DeserializeObject<IList<NewMachine>>(JsonConvert.SerializeObject(Settings.Default.FoundMachines));
            }

            // Appending does not check for an existing entry with the same IP or MAC.
            FoundMachines.Add(newMachine);

            string TempSettingsFoundMachines = Settings.Default.FoundMachines;
            Settings.Default.FoundMachines = JsonConvert.SerializeObject(FoundMachines);

            // The count and the progress report move only when the stored JSON differs from the
            // value before the write.
            if(Settings.Default.FoundMachines != TempSettingsFoundMachines)
            {
                Settings.Default.FoundMachinesCount++;
                bw.ReportProgress(Convert.ToInt32(Settings.Default.Progress));
            }
        }
        /// <summary>
        /// Replaces every entry whose IP and manufacturer both match describers[6] and
        /// describers[1] with the new values. Each replaced entry keeps its own community and port.
        /// Other entries are copied unchanged, so with no match the list stays the same, and an
        /// empty string is written back as an empty JSON array. This method is not synchronized,
        /// unlike SaveToFoundMachines.
        /// </summary>
        public static void UpdateFoundMachines(object[] describers, int[] counters, BackgroundWorker bw)
        {
            IList<NewMachine> FoundMachines = new List<NewMachine>();

            if (Settings.Default.FoundMachines != "")
            {
                IList<NewMachine> FoundMachines_Loop = JsonConvert.DeserializeObject<IList<NewMachine>>(Settings.Default.FoundMachines);
                for (int i = 0; i < FoundMachines_Loop.Count; i++)
                {
                    if (FoundMachines_Loop[i].IP_address == (dynamic)describers[6] && FoundMachines_Loop[i].Manufacturer == (dynamic)describers[1])
                    {
                        NewMachine newMachine = new NewMachine
                        {
                            Status = (dynamic)describers[0],
                            Manufacturer = (dynamic)describers[1],
                            ModelID = (dynamic)describers[2],
                            Model = (dynamic)describers[3],
                            Color = (dynamic)describers[4],
                            MAC_address = (dynamic)describers[5],
                            IP_address = (dynamic)describers[6],
                            CyanStatus = counters[0],
                            MagentaStatus = counters[1],
                            YellowStatus = counters[2],
                            BlackStatus = counters[3],
                            PrintCopyColorStatus = counters[4],
                            PrintCopyBwStatus = counters[5],
                            ScanStatus = counters[6],
                            Community = FoundMachines_Loop[i].Community,
                            Port = FoundMachines_Loop[i].Port,
                            Skipped = false
                        };

                        FoundMachines.Add(newMachine);
                    }
                    else
                    {
                        FoundMachines.Add(FoundMachines_Loop[i]);
                    }
                }
            }

            Settings.Default.FoundMachines = JsonConvert.SerializeObject(FoundMachines);
        }
        /// <summary>
        /// Builds ValidatedMachines from the entries with status 1, with empty location fields, for
        /// the walk-through on Page_MachineDetails. False when there is none to add.
        /// </summary>
        public static bool ValidateMachines()
        {
            IList<ValidatedMachine> ValidatedMachines = new List<ValidatedMachine>();

            if (Settings.Default.FoundMachines != "")
            {
                foreach (NewMachine machine in JsonConvert.DeserializeObject<IList<NewMachine>>(Settings.Default.FoundMachines))
                {
                    if (machine.Status == "1")
                    {
                        ValidatedMachines.Add(new ValidatedMachine
                        {
                            Status = machine.Status,
                            ClientID = Settings.Default.ClientID,
                            Manufacturer = machine.Manufacturer,
                            ModelID = machine.ModelID,
                            Model = machine.Model,
                            Color = machine.Color,
                            MAC_address = machine.MAC_address,
                            IP_address = machine.IP_address,
                            Address = "",
                            Town = "",
                            Country = "",
                            Microlocation = "",
                            CyanStatus = machine.CyanStatus,
                            MagentaStatus = machine.MagentaStatus,
                            YellowStatus = machine.YellowStatus,
                            BlackStatus = machine.BlackStatus,
                            PrintCopyColorStatus = machine.PrintCopyColorStatus,
                            PrintCopyBwStatus = machine.PrintCopyBwStatus,
                            ScanStatus = machine.ScanStatus,
                            Community = machine.Community,
                            Port = machine.Port,
                            Skipped = false
                        });
                    }
                }
            }

            // Returning early leaves ValidatedMachines and the walk-through settings as they were.
            if (ValidatedMachines.Count == 0)
            {
                return false;
            }

            Settings.Default.ValidatedMachines = JsonConvert.SerializeObject(ValidatedMachines);
            Settings.Default.ValidatedMachinesCount = ValidatedMachines.Count;
            // The walk-through restarts at the first validated machine.
            Settings.Default.WalkerNumber = 0;
            Settings.Default.LoadingPage = true;
            return true;
        }
        /// <summary>
        /// Every entry with status "-2" is turned into status "0" with all seven counters zeroed.
        /// Its identity, community and port are kept. Other entries are copied unchanged, and an
        /// empty FoundMachines becomes an empty JSON array.
        /// </summary>
        public static void UpdateErrorFoundMachines(BackgroundWorker bw)
        {
            IList<NewMachine> FoundMachines = new List<NewMachine>();

            if (Settings.Default.FoundMachines != "")
            {
                IList<NewMachine> FoundMachines_Loop = JsonConvert.DeserializeObject<IList<NewMachine>>(Settings.Default.FoundMachines);
                for (int i = 0; i < FoundMachines_Loop.Count; i++)
                {
                    if (FoundMachines_Loop[i].Status == "-2")
                    {
                        NewMachine newMachine = new NewMachine
                        {
                            Status = "0",
                            Manufacturer = FoundMachines_Loop[i].Manufacturer,
                            ModelID = FoundMachines_Loop[i].ModelID,
                            Model = FoundMachines_Loop[i].Model,
                            Color = FoundMachines_Loop[i].Color,
                            MAC_address = FoundMachines_Loop[i].MAC_address,
                            IP_address = FoundMachines_Loop[i].IP_address,
                            CyanStatus = 0,
                            MagentaStatus = 0,
                            YellowStatus = 0,
                            BlackStatus = 0,
                            PrintCopyColorStatus = 0,
                            PrintCopyBwStatus = 0,
                            ScanStatus = 0,
                            Community = FoundMachines_Loop[i].Community,
                            Port = FoundMachines_Loop[i].Port,
                            Skipped = false
                        };

                        FoundMachines.Add(newMachine);
                    }
                    else
                    {
                        FoundMachines.Add(FoundMachines_Loop[i]);
                    }
                }
            }

            Settings.Default.FoundMachines = JsonConvert.SerializeObject(FoundMachines);
        }
    }
}
