/*
 * Carries one machine's full record: client and model identity, network addresses, location,
 * integer statuses for each toner colour, print, copy and scan, plus Community, Port and a Skipped
 * flag.
 */
namespace PelneNo
{
    public class ValidatedMachine
    {
        public string Status { get; set; }
        public int ClientID { get; set; }
        public string Manufacturer { get; set; }
        public int ModelID { get; set; }
        public string Model { get; set; }
        public string Color { get; set; }
        public string MAC_address { get; set; }
        public string IP_address { get; set; }
        public string Address { get; set; }
        public string Town { get; set; }
        public string Country { get; set; }
        public string Microlocation { get; set; }
        public int CyanStatus { get; set; }
        public int MagentaStatus { get; set; }
        public int YellowStatus { get; set; }
        public int BlackStatus { get; set; }
        public int PrintCopyColorStatus { get; set; }
        public int PrintCopyBwStatus { get; set; }
        public int ScanStatus { get; set; }
        /// <summary>
        /// Community and Port are stored next to the IP address; the code here does not show how
        /// they are used.
        /// </summary>
        public string Community { get; set; }
        public int Port { get; set; }
        public bool Skipped { get; set; }
    }
}
