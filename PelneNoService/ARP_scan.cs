/*
 * Finds hosts on the local subnets whose MAC matches a given address and passes each one that
 * answers a ping to SNMP_Get.SNMP_initial. Start_Scan runs "arp -a" and keeps its text in the
 * static output field. It then gathers the IPv4 gateways of interfaces that are up and filters the
 * ARP lines against them. PingHost, checkGatewayIP and ValidateMAC are standalone helpers;
 * Start_Scan calls only PingHost. The remaining classes are plain auto-property holders.
 */
using BCrypt.Net;
using Newtonsoft.Json;
using SnmpSharpNet;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;


namespace PelneNoService
{
    static class ARP_scan
    {
        /// <summary>
        /// Shared by every caller of Start_Scan. If starting or reading arp fails, the parse below
        /// reads whatever this already holds, which is empty before the first successful run.
        /// </summary>
        public static string output = String.Empty;
        public static Process ArpProcess = null;

        public static void Start_Scan(Machine deserializedMachine, string ip_address, string mac_address)
        {
            try
            {
                ProcessStartInfo ProcessInfo;

                ProcessInfo = new ProcessStartInfo("arp", "-a");
                ProcessInfo.CreateNoWindow = true;
                ProcessInfo.UseShellExecute = false;
                ProcessInfo.RedirectStandardOutput = true;

                // Output is redirected and shell execution is off, so ReadToEnd collects the full
                // ARP table text; it blocks until arp closes its output.
                ArpProcess = Process.Start(ProcessInfo);

                output = ArpProcess.StandardOutput.ReadToEnd();
                ArpProcess.Close();
            }
            catch { }
            finally
            {
                if (ArpProcess != null)
                {
                    ArpProcess.Close();
                }
            }

            using (System.IO.StringReader sr = new System.IO.StringReader(output))
            {
                string line = string.Empty;
                StringCollection local_ip_addresses = new StringCollection();

                // Any failure while listing interfaces is swallowed, leaving whatever gateways
                // were collected so far; with none, no line can match and no SNMP call is made.
                try
                {
                    foreach (NetworkInterface f in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (f.OperationalStatus == OperationalStatus.Up)
                        {
                            foreach (GatewayIPAddressInformation d in f.GetIPProperties().GatewayAddresses)
                            {
                                // Only gateway strings shaped like dotted IPv4 are kept, so later
                                // code can assume at least three dots.
                                Regex ipv4_format = new Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}", RegexOptions.None);
                                Match ipv4_result = ipv4_format.Match(d.Address.ToString());
                                if (ipv4_result.Success)
                                {
                                    local_ip_addresses.Add(d.Address.ToString());
                                }
                            }
                        }
                    }
                }
                catch { }

                using (DataTable dt = new DataTable())
                {
                    dt.Columns.Add(new DataColumn("IP_address"));
                    dt.Columns.Add(new DataColumn("MAC_address"));

                    try
                    {
                        // Each ARP line is tested once per gateway, so a line that matches two
                        // gateways sharing the same first two octets yields two rows.
                        while ((line = sr.ReadLine()) != null)
                        {
                            foreach (string address in local_ip_addresses)
                            {
                                try
                                {
                                    int first_dot = address.IndexOf(".");
                                    int second_dot = address.IndexOf(".", first_dot + 1);
                                    string address_sub = address.Substring(0, second_dot);

                                    // Only table entries carry the words dynamic or static;
                                    // interface headers and column titles are skipped.
                                    if (line.Contains("dynamic") || line.Contains("static"))
                                    {
                                        if (line.Contains(address_sub))
                                        {
                                            // Broadcast entries are dropped whatever their letter
                                            // case.
                                            if (!line.ToUpper().Contains("FF-FF-FF-FF-FF-FF"))
                                            {
                                                RegexOptions options = RegexOptions.None;
                                                Regex regex = new Regex(@"[ ]{2,}", options);
                                                line = regex.Replace(line, @" ");

                                                Regex removeBeginningSpaces = new Regex(@"^\s+", options);
                                                line = removeBeginningSpaces.Replace(line, "");

                                                Regex removeEndingSpaces = new Regex(@"\s+$", options);
                                                line = removeEndingSpaces.Replace(line, "");

                                                DataRow dr = dt.NewRow();

                                                string[] split_values = line.Split(' ');
                                                // A line with fewer than two tokens throws here; the
                                                // catch around it skips that line for this gateway
                                                // only.
                                                for (int i = 0; i < 2; i++)
                                                {
                                                    dr[i] = split_values[i];
                                                }

                                                // Keeps a row only when its address is not the
                                                // gateway itself, the printer's address is
                                                // "Unknown", and the table MAC (uppercased, spaces
                                                // turned into dashes) equals mac_address uppercased,
                                                // so mac_address must be dash-separated to match.
                                                if (dr[0].ToString() != address && ip_address == "Unknown" && dr[1].ToString().ToUpper().Replace(" ", "-") == mac_address.ToUpper())
                                                {
                                                    // Only hosts that answer a ping within 10 ms are
                                                    // kept.
                                                    if (PingHost(dr[0].ToString()))
                                                    {
                                                        dt.Rows.Add(dr);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }

                    if (dt.Rows.Count > 0)
                    {
                        // SNMP_Get.SNMP_initial runs concurrently, once per kept row, with the
                        // same machine and mac_address. The table is disposed only after
                        // Parallel.ForEach returns.
                        Parallel.ForEach(dt.AsEnumerable(), dr =>
                        {
                            SNMP_Get.SNMP_initial(deserializedMachine, dr[0].ToString(), mac_address);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether one ICMP echo to ip_address succeeds within 10 ms. A PingException gives
        /// false, while other exceptions reach the caller. The Ping is disposed on every path.
        /// </summary>
        public static bool PingHost(string ip_address)
        {
            bool pingStatus = false;
            Ping ping = null;

            try
            {
                ping = new Ping();

                PingReply reply = ping.Send(ip_address, 10);
                pingStatus = (reply.Status == IPStatus.Success);
            }
            catch (PingException) { }
            finally
            {
                if (ping != null)
                {
                    ping.Dispose();
                }
            }

            return pingStatus;
        }

        /// <summary>
        /// Returns true only when ip_address exactly equals, as a string, the IPv4 gateway of an
        /// interface that is up. Any exception gives false, so an interface query failure reads as
        /// not a gateway.
        /// </summary>
        public static bool checkGatewayIP(string ip_address)
        {
            try
            {
                StringCollection local_ip_addresses = new StringCollection();

                foreach (NetworkInterface f in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (f.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (GatewayIPAddressInformation d in f.GetIPProperties().GatewayAddresses)
                        {
                            Regex ipv4_format = new Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}", RegexOptions.None);
                            Match ipv4_result = ipv4_format.Match(d.Address.ToString());
                            if (ipv4_result.Success)
                            {
                                local_ip_addresses.Add(d.Address.ToString());
                            }
                        }
                    }
                }

                foreach (string address in local_ip_addresses)
                {
                    if (ip_address == address)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// Accepts exactly six two-digit hex pairs joined by dashes, in either letter case:
        /// "00-1a-2B-3c-4D-5e" passes, while the colon form "00:1a:2b:3c:4d:5e" and seven-pair
        /// strings fail. This is the dash form Start_Scan's MAC comparison expects.
        /// </summary>
        public static bool ValidateMAC(string mac_address)
        {
            Regex mac_format = new Regex(@"^([0-9a-fA-F]{2}-){5}[0-9a-fA-F]{2}$", RegexOptions.None);
            Match mac_result = mac_format.Match(mac_address);
            if (mac_result.Success)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    class Library
    {
        public static void WriteLog(string Message)
        {
        }
    }

    public class ReferrerJson
    {
        public string referrer { get; set; }
    }

    public class RecievedSettings
    {
        public string response { get; set; }
        public string getSettingsURL { get; set; }
        public string loginServiceURL { get; set; }
        public string insertReadingsURL { get; set; }
        public int readingsInterval { get; set; }
    }

    public class UserDataJson
    {
        public string uuid { get; set; }
    }

    public class JsonWrapped
    {
        public string method { get; set; }
        public string status { get; set; }
        public string locker { get; set; }
        public string variable { get; set; }
    }

    public class RecievedData
    {
        public string response { get; set; }
        /// <summary>
        /// Holds the Machine records that Start_Scan receives one at a time as deserializedMachine.
        /// </summary>
        public IList<Machine> machines { get; set; }
    }
}
