/*
 * Sweeps the first default gateway's /24 with short pings and sends each answering host an SNMP
 * Get, first as Version 1 and then as Version 2; any agent that answers without error goes to
 * StartScanProcess.AutomaticScan. Manual mode re-pings the saved FoundMachines instead and passes
 * each reachable one to StartScanProcess.ManualScan. SNMP_auth fills this thread's SNMP fields and
 * Loop_auth reads them, so the two must run in that order on one thread. Progress is shared
 * through Settings.Default and pushed out through the BackgroundWorker.
 */
using System;
using System.Threading.Tasks;
using SnmpSharpNet;
using PelneNo.Properties;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Net.NetworkInformation;

namespace PelneNo
{
    /// <summary>
    /// Finds SNMP printers by pinging the gateway's /24 and probing each responder. Also rescans
    /// the saved machines. The sweep probes on several threads, so each keeps its own SNMP objects.
    /// </summary>
    static class ARP_scan
    {
        /// <summary>
        /// These fields start null on every thread and get no initializer. Each SNMP_auth call
        /// rebuilds them before Loop_auth reads them.
        /// </summary>
        [ThreadStatic]
        public static OctetString community_auth;
        [ThreadStatic]
        public static AgentParameters parameters_ver1_auth, parameters_ver2_auth;
        [ThreadStatic]
        public static IpAddress agent_auth;
        [ThreadStatic]
        public static UdpTarget target_auth;
        [ThreadStatic]
        public static Pdu pdu_auth;
        [ThreadStatic]
        public static SnmpV1Packet result_ver1_auth;
        [ThreadStatic]
        public static SnmpV2Packet result_ver2_auth;

        /// <summary>
        /// Takes "automatic" or "manual"; any other value does nothing. Exceptions are swallowed in
        /// both modes, so a failure ends the scan without a report.
        /// </summary>
        public static void Start_Scan(string scan_type, BackgroundWorker bw)
        {
            if (scan_type == "automatic")
            {
                //Get default gateway IP
                System.Collections.Specialized.StringCollection gateway_array = Settings.Default.DefaultGateway;

                //Get positions of the first three dots of default gateway
                int gateway_string_firstdot = gateway_array[0].IndexOf(".");
                int gateway_string_seconddot = gateway_array[0].IndexOf(".", gateway_string_firstdot + 1);
                int gateway_string_thirddot = gateway_array[0].IndexOf(".", gateway_string_seconddot + 1);

                //Get subnet string (only the first three tiers of the IP address)
                string subnet_string = gateway_array[0].Substring(0, gateway_string_thirddot + 1);

                //Assign 100% progress to 255 tasks
                Settings.Default.ProgressStep = 100.0 / 255.0;

                try
                {
                    //Thread Loop
                    Parallel.ForEach(Enumerable.Range(1, 255), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, i =>
                        {
                            // Progress counts hosts started, before the ping, so it advances even
                            // for silent addresses. The lock keeps parallel steps from being lost.
                            lock (Settings.Default)
                            {
                                Settings.Default.Progress += Settings.Default.ProgressStep;
                            }
                            bw.ReportProgress(Convert.ToInt32(Settings.Default.Progress));

                            //If it is not a gateway IP, check for active connection
                            if (!gateway_array.Contains(subnet_string + i.ToString()))
                            {
                                if (PingHost(subnet_string + i.ToString()))
                                {
                                    SNMP_auth(subnet_string + i.ToString(), bw);
                                }
                            }
                        });
                }
                catch
                {

                }
            }
            else if (scan_type == "manual")
            {
                try
                {
                    IList<NewMachine> NewMachines = JsonConvert.DeserializeObject<IList<NewMachine>>(Settings.Default.FoundMachines);

                    for (int i = 0; i < NewMachines.Count; i++)
                    {
                        // Entries with status "1" or "3" are not rescanned. Every other status,
                        // including the ones set by UpdateErrorFoundMachines, is pinged again.
                        if (NewMachines[i].Status != "1" && NewMachines[i].Status != "3")
                        {
                            if (PingHost(NewMachines[i].IP_address))
                            {
                                StartScanProcess.ManualScan(NewMachines[i].IP_address, NewMachines[i].Manufacturer, bw);
                            }
                        }

                        // Runs after every machine, whether or not it was pinged or scanned.
                        GC.Collect();
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// The UdpTarget waits 3000 ms and retries once, so a silent agent costs several seconds on
        /// this thread. The target is closed only if Loop_auth returns normally.
        /// </summary>
        public static void SNMP_auth(string ip_address, BackgroundWorker bw)
        {
            try
            {
                community_auth = new OctetString(Settings.Default.CommunitySNMP);
                parameters_ver1_auth = new AgentParameters(community_auth);
                parameters_ver2_auth = new AgentParameters(community_auth);
                parameters_ver1_auth.Version = SnmpVersion.Ver1;
                parameters_ver2_auth.Version = SnmpVersion.Ver2;

                agent_auth = new IpAddress(ip_address);

                target_auth = new UdpTarget(agent_auth, Settings.Default.PortSNMP, 3000, 1);

                pdu_auth = new Pdu(PduType.Get);

                // The only OID asked for is one in the Printer MIB branch (1.3.6.1.2.1.43). A
                // non-error answer is what marks a host as a printer.
                pdu_auth.VbList.Add("1.3.6.1.2.1.43.5.1.1.1.1");

                Loop_auth(ip_address, bw);

                target_auth.Close();

                pdu_auth.Reset();
                pdu_auth.VbList.Clear();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Any exception in the Version 1 block starts the Version 2 attempt. This includes a
        /// failed request, a cast failure, or a null result reaching Pdu.Reset.
        /// </summary>
        public static void Loop_auth(string ip_address, BackgroundWorker bw)
        {
            //Start SNMP Version 1
            try
            {
                result_ver1_auth = (SnmpV1Packet)target_auth.Request(pdu_auth, parameters_ver1_auth);

                if (result_ver1_auth != null && result_ver1_auth.Pdu.ErrorStatus == 0)
                {
                    StartScanProcess.AutomaticScan(ip_address, bw);
                }

                result_ver1_auth.Pdu.Reset();
                pdu_auth.Reset();
                pdu_auth.VbList.Clear();
            }

            //If failed, start SNMP Version 2
            catch
            {
                try
                {
                    result_ver2_auth = (SnmpV2Packet)target_auth.Request(pdu_auth, parameters_ver2_auth);

                    if (result_ver2_auth != null && result_ver2_auth.Pdu.ErrorStatus == 0)
                    {
                        StartScanProcess.AutomaticScan(ip_address, bw);
                    }

                    result_ver2_auth.Pdu.Reset();
                    pdu_auth.Reset();
                    pdu_auth.VbList.Clear();
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// The stored MAC is upper-cased before the comparison and the argument is not, so callers
        /// must pass it in upper case. An empty ActiveMachines gives false without parsing.
        /// </summary>
        public static bool checkExistingMachine(string mac_address)
        {
            bool result = false;
            if (Settings.Default.ActiveMachines != "")
            {
                IList<Machine> ActiveMachines_Loop = JsonConvert.DeserializeObject<IList<Machine>>(Settings.Default.ActiveMachines);
                for (int i = 0; i < ActiveMachines_Loop.Count; i++)
                {
                    if (ActiveMachines_Loop[i].MAC_address.ToUpper() == mac_address)
                    {
                        result = true;
                        break;
                    }
                }
            }

            if (result)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool PingHost(string ip_address)
        {
            bool pingStatus = false;
            Ping ping = null;

            try
            {
                ping = new Ping();
                // The timeout is 10 ms, so only hosts that reply at once count as active.
                PingReply reply = ping.Send(ip_address, 10);
                pingStatus = reply.Status == IPStatus.Success;
            }
            catch (PingException) { }
            finally
            {
                if (ping != null)
                    ping.Dispose();
            }

            return pingStatus;
        }
    }
}
