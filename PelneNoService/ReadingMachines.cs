/*
 * Defines a wrapper whose readingMachines list carries ReadingMachine records. Each record mixes
 * identity and network fields with Int32 status values for each ink color and for the counters.
 */
using System;
using System.Collections.Generic;

namespace PelneNoService
{
    public class ReadingMachines
    {
        public IList<ReadingMachine> readingMachines { get; set; }
    }
    public class ReadingMachine
    {
        public Int32 ID { get; set; }
        public Int32 Rented_by_partner { get; set; }
        public String Manufacturer { get; set; }
        public String Model { get; set; }
        public String Serial_number { get; set; }
        public String MAC_address { get; set; }
        public String IP_address { get; set; }
        /// <summary>
        /// Only the combined print-and-copy counters and scans get status fields here, unlike the
        /// separate print and copy counter OIDs on Machine.
        /// </summary>
        public Int32 CyanStatus { get; set; }
        public Int32 MagentaStatus { get; set; }
        public Int32 YellowStatus { get; set; }
        public Int32 BlackStatus { get; set; }
        public Int32 PrintCopyColorStatus { get; set; }
        public Int32 PrintCopyBwStatus { get; set; }
        public Int32 ScanStatus { get; set; }
        public String Community { get; set; }
        public Int32 Port { get; set; }
    }
    
}
