using System;
using System.ComponentModel;
using SnmpSharpNet;
using PelneNo.Properties;

namespace PelneNo
{
    /// <summary>
    /// Reads one printer through one OID collection and hands the values to StartScanProcess.
    /// </summary>
    class SNMP_Get
    {
        /// <summary>
        /// A machine that does not answer the model OID, or whose model text does not contain
        /// Model_OID_value, is not of this collection, so nothing is saved. A machine that does not
        /// answer it with SNMP v1 is read with v2c, as ARP_scan probes. "automatic" adds an entry
        /// to FoundMachines and "manual" updates the saved one; nothing is saved once bw is cancelled.
        /// </summary>
        public static void SNMP_initial(string scan_type, string ip_address, string mac_address, OIDCollection collection, BackgroundWorker bw)
        {
            UdpTarget target = new UdpTarget(new IpAddress(ip_address), Settings.Default.PortSNMP, 3000, 1);
            AgentParameters parameters = new AgentParameters(new OctetString(Settings.Default.CommunitySNMP));
            parameters.Version = SnmpVersion.Ver1;

            try
            {
                AsnType model = Get(target, parameters, collection.Model_OID);
                if (model == null)
                {
                    parameters.Version = SnmpVersion.Ver2;
                    model = Get(target, parameters, collection.Model_OID);
                }
                if (model == null || !model.ToString().Contains(collection.Model_OID_value))
                {
                    return;
                }

                // Any OID of the collection that does not answer a number leaves the entry at -2.
                bool complete = true;
                Func<string, long> read = oid =>
                {
                    long value = 0;
                    if (!string.IsNullOrEmpty(oid))
                    {
                        AsnType result = Get(target, parameters, oid);
                        if (result == null || !long.TryParse(result.ToString(), out value))
                        {
                            complete = false;
                        }
                    }
                    return value;
                };
                // The level names the picture Resources/<Colour>_<level>.png, so it stays within 0 to 100.
                Func<string, string, int> level = (current, max) =>
                {
                    long c = read(current), m = read(max);
                    return (int)Math.Max(0, Math.Min(100, m > 0 ? c * 100 / m : 0));
                };
                // Without a combined print-and-copy OID the counter is the print OID plus the copy OID.
                Func<string, string, string, int> counter = (combined, print, copy) =>
                    (int)(!string.IsNullOrEmpty(combined) ? read(combined) : read(print) + read(copy));

                if (mac_address == null)
                {
                    OctetString mac = Get(target, parameters, collection.MAC_address_OID) as OctetString;
                    if (mac != null && mac.ToArray().Length == 6)
                    {
                        mac_address = BitConverter.ToString(mac.ToArray());
                    }
                    else
                    {
                        mac_address = "";
                        complete = false;
                    }
                }

                // A mono machine reads black only.
                bool color = collection.Color != "0";
                int[] counters = new int[]
                {
                    color ? level(collection.Cyan_ink_current_OID, collection.Cyan_ink_max_OID) : 0,
                    color ? level(collection.Magenta_ink_current_OID, collection.Magenta_ink_max_OID) : 0,
                    color ? level(collection.Yellow_ink_current_OID, collection.Yellow_ink_max_OID) : 0,
                    level(collection.Black_ink_current_OID, collection.Black_ink_max_OID),
                    counter(collection.Print_and_copy_color_count_OID, collection.Print_color_count_OID, collection.Copy_color_count_OID),
                    counter(collection.Print_and_copy_bw_count_OID, collection.Print_bw_count_OID, collection.Copy_bw_count_OID),
                    (int)read(collection.Scan_count_OID)
                };

                string status = ARP_scan.checkExistingMachine(mac_address) ? "3" : complete ? "1" : "-2";
                object[] describers = new object[] { status, collection.Manufacturer, collection.ID, collection.Model, collection.Color, mac_address, ip_address };

                if (bw.CancellationPending)
                {
                    return;
                }
                if (scan_type == "automatic")
                {
                    StartScanProcess.SaveToFoundMachines(describers, counters, bw);
                }
                else if (scan_type == "manual")
                {
                    StartScanProcess.UpdateFoundMachines(describers, counters, bw);
                }
            }
            finally
            {
                target.Close();
            }
        }

        /// <summary>
        /// One GET of one OID; null when the machine does not answer or reports an error.
        /// </summary>
        private static AsnType Get(UdpTarget target, AgentParameters parameters, string oid)
        {
            try
            {
                Pdu pdu = new Pdu(PduType.Get);
                pdu.VbList.Add(oid);
                SnmpPacket result = target.Request(pdu, parameters);
                if (result.Pdu.ErrorStatus == 0)
                {
                    return result.Pdu.VbList[0].Value;
                }
            }
            catch { }
            return null;
        }
    }
}
