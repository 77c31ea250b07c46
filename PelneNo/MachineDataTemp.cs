/*
 * Holds one machine's editable entry: its object and name, a checkbox state, a _walker count,
 * location fields and a skipped flag.
 */
namespace PelneNo
{
    public class MachineDataTemp
    {
        public string _object { get; set; }
        public string _objectName { get; set; }
        public bool _checkboxChecked { get; set; }
        public int _walker { get; set; }
        public string _address { get; set; }
        public string _town { get; set; }
        public string _country { get; set; }
        public string _microlocation { get; set; }
        public bool _skipped { get; set; }
    }
}
