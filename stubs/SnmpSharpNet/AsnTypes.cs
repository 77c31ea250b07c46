// Stand-in for the SnmpSharpNet library (not served by the package registry): our own SNMP v1/v2c GET client.
using System;
using System.Linq;
using System.Text;

namespace SnmpSharpNet
{
    public abstract class AsnType { }

    // INTEGER, Counter32, Gauge32 and TimeTicks: ToString gives the decimal number.
    public abstract class Number : AsnType
    {
        private readonly long value;
        internal Number(long value) { this.value = value; }
        public override string ToString() { return value.ToString(); }
    }

    /// <summary>
    /// Constructors are internal in this stub, unlike SnmpSharpNet, where calling code can build
    /// Integer32, Counter32, Gauge32 and TimeTicks values.
    /// </summary>
    public class Integer32 : Number { internal Integer32(int value) : base(value) { } }
    public class Counter32 : Number { internal Counter32(uint value) : base(value) { } }
    public class Gauge32 : Number { internal Gauge32(uint value) : base(value) { } }
    public class TimeTicks : Number { internal TimeTicks(uint value) : base(value) { } }

    public class OctetString : AsnType
    {
        private readonly byte[] data;
        public OctetString(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        public OctetString(byte[] data) { this.data = (byte[])(data ?? new byte[0]).Clone(); }
        public byte[] ToArray() { return (byte[])data.Clone(); }
        public override string ToString() { return Encoding.UTF8.GetString(data); }
    }

    public class Oid : AsnType
    {
        internal readonly uint[] Arcs;
        public Oid(string dotted)
        {
            Arcs = dotted.Trim().TrimStart('.').Split('.').Select(uint.Parse).ToArray();
            if (Arcs.Length < 2) throw new ArgumentException("OID needs at least two arcs: " + dotted);
        }
        internal Oid(uint[] arcs) { Arcs = arcs; }
        public override string ToString() { return string.Join(".", Arcs); }
    }

    public class Null : AsnType { public override string ToString() { return "Null"; } }
    public class NoSuchObject : AsnType { public override string ToString() { return "noSuchObject"; } }
    public class NoSuchInstance : AsnType { public override string ToString() { return "noSuchInstance"; } }
    public class EndOfMibView : AsnType { public override string ToString() { return "endOfMibView"; } }
}
