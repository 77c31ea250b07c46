// Stand-in for the SnmpSharpNet library (not served by the package registry): our own SNMP v1/v2c GET client.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SnmpSharpNet
{
    /// <summary>
    /// This stub has no Ver3, unlike SnmpSharpNet, which also offers SNMP version 3.
    /// </summary>
    public enum SnmpVersion { Ver1, Ver2 }

    public enum PduType { Get }

    public class SnmpException : Exception
    {
        public SnmpException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class AgentParameters
    {
        internal readonly OctetString Community;
        public AgentParameters(OctetString community) { Community = community; Version = SnmpVersion.Ver1; }
        public SnmpVersion Version { get; set; }
    }

    public class IpAddress
    {
        internal readonly System.Net.IPAddress Address;
        public IpAddress(string dottedQuad) { Address = System.Net.IPAddress.Parse(dottedQuad); }
        public override string ToString() { return Address.ToString(); }
    }

    public class Vb
    {
        internal Vb(Oid oid, AsnType value) { Oid = oid; Value = value; }
        public Oid Oid { get; private set; }
        public AsnType Value { get; private set; }
    }

    public class VbCollection : IEnumerable<Vb>
    {
        private readonly List<Vb> list = new List<Vb>();
        public void Add(string oid) { list.Add(new Vb(new Oid(oid), new Null())); }
        internal void Add(Vb vb) { list.Add(vb); }
        public void Clear() { list.Clear(); }
        public int Count { get { return list.Count; } }
        public Vb this[int index] { get { return list[index]; } }
        public IEnumerator<Vb> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }

    public class Pdu
    {
        /// <summary>
        /// The type argument is ignored in this stub, unlike SnmpSharpNet, whose Pdu keeps it in
        /// its Type property.
        /// </summary>
        public Pdu(PduType type) { VbList = new VbCollection(); }
        internal int ErrorIndex;
        public VbCollection VbList { get; private set; }
        public int ErrorStatus { get; internal set; }
        public void Reset() { ErrorStatus = 0; ErrorIndex = 0; }
    }

    public abstract class SnmpPacket
    {
        internal SnmpPacket(Pdu pdu) { Pdu = pdu; }
        public Pdu Pdu { get; private set; }
    }

    public class SnmpV1Packet : SnmpPacket { internal SnmpV1Packet(Pdu pdu) : base(pdu) { } }

    public class SnmpV2Packet : SnmpPacket { internal SnmpV2Packet(Pdu pdu) : base(pdu) { } }
}
