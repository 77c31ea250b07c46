using System.Collections.Generic;
using SnmpSharpNet;
using Newtonsoft.Json;

namespace PelneNoService
{
    class StartScanProcess
    {
        public static void Scan()
        {
            IList<Machine> machines = JsonConvert.DeserializeObject<IList<Machine>>(Properties.Settings.Default.ActiveMachines);
            
            for (int i = 0; i < machines.Count; i++)
            {
                bool gatewayIP = ARP_scan.checkGatewayIP(machines[i].IP_address);
                bool validMAC = ARP_scan.ValidateMAC(machines[i].MAC_address);
                // SNMP is used only when checkGatewayIP returns false and the MAC is valid. A
                // valid MAC with checkGatewayIP true goes to the ARP scan with "Unknown" as the
                // IP, and an invalid MAC skips the machine entirely.
                if (!gatewayIP && validMAC)
                {
                    SNMP_Get.SNMP_initial(machines[i], machines[i].IP_address, machines[i].MAC_address);
                }

                else if (validMAC)
                {
                    ARP_scan.Start_Scan(machines[i], "Unknown", machines[i].MAC_address);
                }
            }
            
        }

        /// <summary>
        /// The positions are fixed. describers needs at least 9 entries (ID, partner, manufacturer,
        /// model, serial, MAC, IP, community, port), and counters needs at least 7.
        /// </summary>
        public static void UpdateMachines(dynamic[] describers, int[] counters)
        {
            // Read remaining data into machine variables
            ReadingMachine result = new ReadingMachine();
            int id = 0;
            // A value that fails to parse leaves 0, so "12" becomes 12 but "abc" becomes 0.
            // Because describers is dynamic, the call binds at runtime and needs a string here.
            int.TryParse(describers[0], out id);
            result.ID = id;
            int partner = 0;
            int.TryParse(describers[1], out partner);
            result.Rented_by_partner = partner;
            result.Manufacturer = describers[2];
            result.Model = describers[3];
            result.Serial_number = describers[4];
            result.MAC_address = describers[5];
            result.IP_address = describers[6];
            // Update Counter Values
            result.CyanStatus = counters[0];
            result.MagentaStatus = counters[1];
            result.YellowStatus = counters[2];
            result.BlackStatus = counters[3];
            result.PrintCopyColorStatus = counters[4];
            result.PrintCopyBwStatus = counters[5];
            result.ScanStatus = counters[6];
            // Community and Port come from describers 7 and 8, not from counters.
            result.Community = describers[7];
            result.Port = describers[8];
            // Running list of successfully read machines
            IList<ReadingMachine> machinesLog = new List<ReadingMachine>();

            // Check if data has already been saved to avoid data loss
            if (Properties.Settings.Default.SuccessMachines != "")
            {
                // Deserialize if logging file is not new
                IList<ReadingMachine> items = JsonConvert.DeserializeObject<IList<ReadingMachine>>(Properties.Settings.Default.SuccessMachines);
                // Cast as running list to push the new insertions to the result
                for (int i = 0; i < items.Count; i++)
                {
                    // Earlier readings keep their order and are never deduplicated, so a machine
                    // read twice appears twice.
                    machinesLog.Add(items[i]);
                }
            }

            else
            {
                IList<ReadingMachine> items = JsonConvert.DeserializeObject<IList<ReadingMachine>>(JsonConvert.SerializeObject(Properties.Settings.Default.SuccessMachines));
            }
            // Append new row to the existing variable
            machinesLog.Add(result); 
            // Serialize object to JSON format for persistent saving
            Properties.Settings.Default.SuccessMachines = JsonConvert.SerializeObject(machinesLog);
        }

    }
}
