/*
 * Shapes a received reply: a response string with lists of per-machine callbacks and machines,
 * each callback carrying a status, MachineID and MAC and IP addresses.
 */
using System.Collections.Generic;

namespace PelneNo
{
    public class RecievedResponse
    {
        public string response { get; set; }
        public IList<Callback> callbacks { get; set; }
        public IList<Machine> machines { get; set; }
    }

    public class Callback
    {
        public string Status { get; set; }
        public int MachineID { get; set; }
        public string MAC_address { get; set; }
        public string IP_address { get; set; }
    }
}
