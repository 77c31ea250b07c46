// Stand-in for the SnmpSharpNet library (not served by the package registry): our own SNMP v1/v2c GET client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace SnmpSharpNet
{
    public class UdpTarget
    {
        private readonly Socket socket;
        private readonly int timeoutMs, retries;
        private readonly Random random = new Random(Guid.NewGuid().GetHashCode());

        public UdpTarget(IpAddress address, int port, int timeoutMs, int retries)
        {
            this.timeoutMs = Math.Max(1, timeoutMs);
            this.retries = Math.Max(0, retries);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Connect(new IPEndPoint(address.Address, port)); // connected: ICMP port-unreachable surfaces as an error
        }

        public SnmpPacket Request(Pdu pdu, AgentParameters param)
        {
            int version = param.Version == SnmpVersion.Ver2 ? 1 : 0;
            int requestId = random.Next(1, int.MaxValue);
            // Ber.EncodeGet always writes a GetRequest (tag 0xA0) with a Null value in each
            // binding, whatever pdu.Type and the bindings' values are. SnmpSharpNet encodes the
            // PDU's own type, so a GetNext, GetBulk or Set request goes out as a plain GET in this
            // stub.
            byte[] request = Ber.EncodeGet(version, param.Community.ToArray(), requestId, pdu);
            byte[] buffer = new byte[65536];
            try
            {
                for (int attempt = 0; attempt <= retries; attempt++)
                {
                    socket.Send(request);
                    int deadline = Environment.TickCount + timeoutMs;
                    while (true)
                    {
                        int remaining = deadline - Environment.TickCount;
                        if (remaining <= 0) break;
                        socket.ReceiveTimeout = remaining;
                        int n;
                        try { n = socket.Receive(buffer); }
                        catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock) { break; }
                        Pdu response = Ber.DecodeResponse(buffer, n, requestId);
                        if (response == null) continue;
                        if (version == 1) return new SnmpV2Packet(response);
                        return new SnmpV1Packet(response);
                    }
                }
            }
            catch (SocketException e) { throw new SnmpException("SNMP request failed: " + e.Message, e); }
            catch (ObjectDisposedException e) { throw new SnmpException("SNMP target is closed", e); }
            throw new SnmpException("SNMP request timed out");
        }

        public void Close() { socket.Close(); }
    }

    internal static class Ber
    {
        internal static byte[] EncodeGet(int version, byte[] community, int requestId, Pdu pdu)
        {
            var vbs = new List<byte[]>();
            foreach (Vb vb in pdu.VbList)
                vbs.Add(Tlv(0x30, Tlv(0x06, EncodeOid(vb.Oid)), Tlv(0x05)));
            byte[] body = Tlv(0xA0, Tlv(0x02, EncodeInt(requestId)), Tlv(0x02, EncodeInt(0)), Tlv(0x02, EncodeInt(0)), Tlv(0x30, vbs.ToArray()));
            return Tlv(0x30, Tlv(0x02, EncodeInt(version)), Tlv(0x04, community), body);
        }

        private static byte[] Tlv(byte tag, params byte[][] parts)
        {
            var ms = new MemoryStream();
            int len = 0;
            foreach (byte[] p in parts) len += p.Length;
            ms.WriteByte(tag);
            if (len < 0x80) ms.WriteByte((byte)len);
            else
            {
                var lb = new List<byte>();
                for (int l = len; l > 0; l >>= 8) lb.Insert(0, (byte)l);
                ms.WriteByte((byte)(0x80 | lb.Count));
                ms.Write(lb.ToArray(), 0, lb.Count);
            }
            foreach (byte[] p in parts) ms.Write(p, 0, p.Length);
            return ms.ToArray();
        }

        private static byte[] EncodeInt(long v)
        {
            var b = new List<byte>();
            for (int i = 7; i >= 0; i--) b.Add((byte)(v >> (8 * i)));
            while (b.Count > 1 && ((b[0] == 0 && (b[1] & 0x80) == 0) || (b[0] == 0xFF && (b[1] & 0x80) != 0))) b.RemoveAt(0);
            return b.ToArray();
        }

        private static byte[] EncodeOid(Oid oid)
        {
            var b = new List<byte>();
            uint[] a = oid.Arcs;
            for (int i = 1; i < a.Length; i++)
            {
                ulong sub = i == 1 ? 40UL * a[0] + a[1] : a[i];
                var chunk = new List<byte> { (byte)(sub & 0x7F) };
                for (sub >>= 7; sub > 0; sub >>= 7) chunk.Insert(0, (byte)(0x80 | (sub & 0x7F)));
                b.AddRange(chunk);
            }
            return b.ToArray();
        }

        // Reads a tag and length at p; leaves p at the start of the contents and returns the content length.
        private static int Read(byte[] b, int end, ref int p, out byte tag)
        {
            tag = b[p++];
            int len = b[p++];
            if (len >= 0x80)
            {
                int n = len & 0x7F;
                if (n == 0 || n > 4) throw new FormatException("bad BER length");
                len = 0;
                for (int i = 0; i < n; i++) len = (len << 8) | b[p++];
            }
            if (len < 0 || p + len > end) throw new FormatException("BER length overruns data");
            return len;
        }

        private static long ReadInt(byte[] b, int end, ref int p, bool signed)
        {
            byte tag;
            int len = Read(b, end, ref p, out tag);
            long v = ToLong(b, p, len, signed);
            p += len;
            return v;
        }

        private static long ToLong(byte[] b, int p, int len, bool signed)
        {
            long v = signed && len > 0 && (b[p] & 0x80) != 0 ? -1 : 0;
            for (int i = 0; i < len; i++) v = (v << 8) | b[p + i];
            return v;
        }

        // Returns the response PDU, or null if the datagram is not a valid response to requestId.
        internal static Pdu DecodeResponse(byte[] b, int end, int requestId)
        {
            try
            {
                int p = 0;
                byte tag;
                Read(b, end, ref p, out tag);
                if (tag != 0x30) return null;
                ReadInt(b, end, ref p, true); // version
                int len = Read(b, end, ref p, out tag); // community
                p += len;
                int pduEnd = Read(b, end, ref p, out tag) + p;
                if (tag != 0xA2) return null;
                if (ReadInt(b, pduEnd, ref p, true) != requestId) return null;
                // The decoded reply is marked PduType.Get here, whereas SnmpSharpNet gives a
                // decoded reply the Response type.
                var pdu = new Pdu(PduType.Get);
                pdu.ErrorStatus = (int)ReadInt(b, pduEnd, ref p, true);
                pdu.ErrorIndex = (int)ReadInt(b, pduEnd, ref p, true);
                int listEnd = Read(b, pduEnd, ref p, out tag) + p;
                while (p < listEnd)
                {
                    int vbEnd = Read(b, listEnd, ref p, out tag) + p;
                    len = Read(b, vbEnd, ref p, out tag);
                    Oid oid = DecodeOid(b, p, len);
                    p += len;
                    len = Read(b, vbEnd, ref p, out tag);
                    pdu.VbList.Add(new Vb(oid, DecodeValue(tag, b, p, len)));
                    p = vbEnd;
                }
                return pdu;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// Counter64, Opaque and IpAddress values come back as OctetString in this stub, while
        /// SnmpSharpNet decodes them to its own Counter64, Opaque and IpAddress types.
        /// </summary>
        private static AsnType DecodeValue(byte tag, byte[] b, int p, int len)
        {
            switch (tag)
            {
                case 0x02: return new Integer32(unchecked((int)ToLong(b, p, len, true)));
                case 0x05: return new Null();
                case 0x06: return DecodeOid(b, p, len);
                case 0x41: return new Counter32(unchecked((uint)ToLong(b, p, len, false)));
                case 0x42: return new Gauge32(unchecked((uint)ToLong(b, p, len, false)));
                case 0x43: return new TimeTicks(unchecked((uint)ToLong(b, p, len, false)));
                case 0x80: return new NoSuchObject();
                case 0x81: return new NoSuchInstance();
                case 0x82: return new EndOfMibView();
                default: // OCTET STRING, IpAddress and anything else: the raw bytes
                    var data = new byte[len];
                    Array.Copy(b, p, data, 0, len);
                    return new OctetString(data);
            }
        }

        private static Oid DecodeOid(byte[] b, int p, int len)
        {
            var arcs = new List<uint>();
            ulong sub = 0;
            for (int i = p; i < p + len; i++)
            {
                sub = (sub << 7) | (uint)(b[i] & 0x7F);
                if ((b[i] & 0x80) != 0) continue;
                if (arcs.Count == 0)
                {
                    uint first = sub < 40 ? 0u : sub < 80 ? 1u : 2u;
                    arcs.Add(first);
                    arcs.Add(unchecked((uint)(sub - 40 * first)));
                }
                else arcs.Add(unchecked((uint)sub));
                sub = 0;
            }
            if (arcs.Count < 2) throw new FormatException("bad OID");
            return new Oid(arcs.ToArray());
        }
    }
}
