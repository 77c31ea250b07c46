/*
 * Holds one machine's configuration as plain settable properties with no logic. It carries
 * identity and network details, the SNMP community and port, and a set of OID strings: a current
 * and a max OID for each of four ink colors, plus seven counter OIDs.
 */
using System;

namespace PelneNoService
{
    public class Machine
    {
        /// <summary>
        /// ID and Rented_by_partner are strings here, while ReadingMachine declares the same-named
        /// properties as Int32, so copying between the two types needs a conversion.
        /// </summary>
        public String ID { get; set; }
        public String Rented_by_partner { get; set; }
        public String Manufacturer { get; set; }
        public String Model { get; set; }
        public String Serial_number { get; set; }
        public String MAC_address { get; set; }
        public String IP_address { get; set; }
        public String Color { get; set; }
        public String Model_OID_value { get; set; }
        public String Model_OID { get; set; }
        public String MAC_address_OID { get; set; }
        /// <summary>
        /// Each ink color has a current and a max OID, kept as two separate strings.
        /// </summary>
        public String Cyan_ink_current_OID { get; set; }
        public String Cyan_ink_max_OID { get; set; }
        public String Magenta_ink_current_OID { get; set; }
        public String Magenta_ink_max_OID { get; set; }
        public String Yellow_ink_current_OID { get; set; }
        public String Yellow_ink_max_OID { get; set; }
        public String Black_ink_current_OID { get; set; }
        public String Black_ink_max_OID { get; set; }

        public String Print_and_copy_color_count_OID { get; set; }
        public String Print_and_copy_bw_count_OID { get; set; }
        public String Print_color_count_OID { get; set; }
        public String Print_bw_count_OID { get; set; }
        public String Copy_color_count_OID { get; set; }
        public String Copy_bw_count_OID { get; set; }
        public String Scan_count_OID { get; set; }
        public Int32 Ink_low { get; set; }
        public Int32 Ink_step { get; set; }



        public String CommunitySNMP { get; set; }
        public Int32 PortSNMP { get; set; }
    }
}
