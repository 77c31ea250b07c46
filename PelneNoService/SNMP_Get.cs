using System;
using SnmpSharpNet;

namespace PelneNoService
{
    /// <summary>
    /// Reads the levels and counters of one registered machine and hands them to
    /// StartScanProcess.UpdateMachines.
    /// </summary>
    class SNMP_Get
    {
        /// <summary>
        /// Reads only when the MAC that the machine at ip_address answers equals mac_address, so a
        /// printer that now stands at another machine's address is not read in its place. A machine
        /// that does not answer the MAC with SNMP v1 is read with v2c.
        /// </summary>
        public static void SNMP_initial(Machine machine, string ip_address, string mac_address)
        {
            UdpTarget target = new UdpTarget(new IpAddress(ip_address), machine.PortSNMP, 3000, 1);
            AgentParameters parameters = new AgentParameters(new OctetString(machine.CommunitySNMP));
            parameters.Version = SnmpVersion.Ver1;

            try
            {
                AsnType answer = Get(target, parameters, machine.MAC_address_OID);
                if (answer == null)
                {
                    parameters.Version = SnmpVersion.Ver2;
                    answer = Get(target, parameters, machine.MAC_address_OID);
                }
                OctetString mac = answer as OctetString;
                if (mac == null || !string.Equals(BitConverter.ToString(mac.ToArray()), mac_address, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // A value that can't be read counts as 0.
                Func<string, long> read = oid =>
                {
                    long value = 0;
                    AsnType result = string.IsNullOrEmpty(oid) ? null : Get(target, parameters, oid);
                    if (result != null)
                    {
                        long.TryParse(result.ToString(), out value);
                    }
                    return value;
                };
                Func<string, string, int> level = (current, max) =>
                {
                    long c = read(current), m = read(max);
                    return (int)Math.Max(0, Math.Min(100, m > 0 ? c * 100 / m : 0));
                };
                // Without a combined print-and-copy OID the counter is the print OID plus the copy OID.
                Func<string, string, string, int> counter = (combined, print, copy) =>
                    (int)(!string.IsNullOrEmpty(combined) ? read(combined) : read(print) + read(copy));

                // A mono machine reads black only.
                bool color = machine.Color != "0";
                int[] counters = new int[]
                {
                    color ? level(machine.Cyan_ink_current_OID, machine.Cyan_ink_max_OID) : 0,
                    color ? level(machine.Magenta_ink_current_OID, machine.Magenta_ink_max_OID) : 0,
                    color ? level(machine.Yellow_ink_current_OID, machine.Yellow_ink_max_OID) : 0,
                    level(machine.Black_ink_current_OID, machine.Black_ink_max_OID),
                    counter(machine.Print_and_copy_color_count_OID, machine.Print_color_count_OID, machine.Copy_color_count_OID),
                    counter(machine.Print_and_copy_bw_count_OID, machine.Print_bw_count_OID, machine.Copy_bw_count_OID),
                    (int)read(machine.Scan_count_OID)
                };

                StartScanProcess.UpdateMachines(new dynamic[] { machine.ID, machine.Rented_by_partner, machine.Manufacturer, machine.Model, machine.Serial_number, mac_address, ip_address, machine.CommunitySNMP, machine.PortSNMP }, counters);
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
