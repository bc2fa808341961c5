/*
 * Builds SNMP v2c messages by hand in BER and exchanges them over one UDP socket per read.
 * GetDataByOid decides which requests to send and when to stop. Request encodes each message with
 * Tlv, Concat, EncodeOid and EncodeInteger, then takes the reply apart with BerReader, DecodeOid
 * and DecodeValue. Every value is returned as text in a TableData row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace CommonUtils
{
    /// <summary>
    /// SNMP v2c 读取（团体名 public，UDP）：GETNEXT 遍历子树，子树为空时 GET 该 OID 本身
    /// </summary>
    public static class SnmpHelper
    {
        private const string Community = "public";
        private const int Timeout = 2000;
        /// <summary>
        /// Caps the GETNEXT walk so an agent that keeps answering inside the subtree cannot keep
        /// the loop running forever.
        /// </summary>
        private const int MaxRows = 1000;

        public static List<TableData> GetDataByOid(string oid, string ip, int port)
        {
            var rows = new List<TableData>();
            // A leading dot is dropped, so ".1.3.6" and "1.3.6" walk the same subtree; an empty or
            // non-numeric OID fails in EncodeOid and ends with an empty list.
            string root = (oid ?? "").Trim().TrimStart('.');
            try
            {
                // Any exception, including a receive timeout in the middle of the walk, throws
                // away the rows already read and returns an empty list.
                using (var client = new UdpClient())
                {
                    client.Client.ReceiveTimeout = Timeout;
                    client.Connect(ip, port);
                    string current = root;
                    while (rows.Count < MaxRows)
                    {
                        var row = Request(client, 0xA1, current, out byte type);
                        // The walk stops on no row, on the endOfMibView marker 0x82, or when the
                        // returned OID no longer starts with root plus a dot; the dot keeps root
                        // "1.3.6.1.2" from matching "1.3.6.1.20".
                        if (row == null || type == 0x82 || !row.Oid.StartsWith(root + "."))
                        {
                            break;
                        }
                        rows.Add(row);
                        current = row.Oid;
                    }
                    if (rows.Count == 0)
                    {
                        var row = Request(client, 0xA0, root, out byte type);
                        // A GET answered with an exception marker (0x80 noSuchObject, 0x81
                        // noSuchInstance, 0x82 endOfMibView) adds nothing.
                        if (row != null && type != 0x80 && type != 0x81 && type != 0x82)
                        {
                            rows.Add(row);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 超时或无法连接：返回空列表
                return new List<TableData>();
            }
            return rows;
        }

        /// <summary>
        /// 发送一次请求（0xA0 GET，0xA1 GETNEXT），返回应答中的第一个变量
        /// </summary>
        private static TableData Request(UdpClient client, byte pduType, string oid, out byte valueType)
        {
            // 不小于 0x800000：四字节编码正好是最短形式（X.690 8.3.2）
            int requestId = new Random().Next(0x800000, int.MaxValue);
            // A binding list with one binding, the OID paired with a BER NULL (05 00) as the value
            // placeholder.
            byte[] varBind = Tlv(0x30, Tlv(0x30, Concat(Tlv(0x06, EncodeOid(oid)), new byte[] { 0x05, 0x00 })));
            byte[] pdu = Tlv(pduType, Concat(Tlv(0x02, EncodeInteger(requestId)), Tlv(0x02, new byte[] { 0 }), Tlv(0x02, new byte[] { 0 }), varBind));
            // Version field 1 marks SNMP v2c, and the community is sent as an ASCII octet string.
            byte[] message = Tlv(0x30, Concat(Tlv(0x02, new byte[] { 1 }), Tlv(0x04, Encoding.ASCII.GetBytes(Community)), pdu));
            client.Send(message, message.Length);

            // Replies with a different request id, such as a late answer to an earlier timed-out
            // request, are skipped, and Receive waits again until the timeout throws.
            while (true)
            {
                var remote = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                byte[] response = client.Receive(ref remote);
                var reader = new BerReader(response);
                var body = new BerReader(reader.Read(out _));
                body.Read(out _); // version
                body.Read(out _); // community
                var responsePdu = new BerReader(body.Read(out _));
                if (DecodeInteger(responsePdu.Read(out _), true) != requestId)
                {
                    continue;
                }
                long errorStatus = DecodeInteger(responsePdu.Read(out _), true);
                responsePdu.Read(out _); // error index
                var bindings = new BerReader(responsePdu.Read(out _));
                // valueType has to be assigned before the null return; a nonzero error status or
                // an empty binding list gives null, which ends the walk.
                valueType = 0;
                if (errorStatus != 0 || bindings.AtEnd)
                {
                    return null;
                }
                var binding = new BerReader(bindings.Read(out _));
                string name = DecodeOid(binding.Read(out _));
                byte[] value = binding.Read(out valueType);
                return new TableData { Oid = name, Value = DecodeValue(valueType, value) };
            }
        }

        /// <summary>
        /// Octet strings decode as UTF-8 with trailing NULs removed and INTEGER as signed.
        /// Counter32, Gauge32, TimeTicks and Counter64 decode as unsigned, and IpAddress as dotted
        /// bytes. Any other type, including NULL and the exception markers, becomes "".
        /// </summary>
        private static string DecodeValue(byte type, byte[] value)
        {
            switch (type)
            {
                case 0x04:
                    return Encoding.UTF8.GetString(value).TrimEnd('\0');
                case 0x02:
                    return DecodeInteger(value, true).ToString();
                case 0x41:
                case 0x42:
                case 0x43:
                case 0x46:
                    return DecodeInteger(value, false).ToString();
                case 0x06:
                    return DecodeOid(value);
                case 0x40:
                    return string.Join(".", value);
                default:
                    return "";
            }
        }

        private static byte[] EncodeOid(string oid)
        {
            int[] parts = oid.Split('.').Select(int.Parse).ToArray();
            var bytes = new List<byte> { (byte)(parts[0] * 40 + parts[1]) };
            foreach (int part in parts.Skip(2))
            {
                var chunk = new List<byte> { (byte)(part & 0x7F) };
                for (int rest = part >> 7; rest > 0; rest >>= 7)
                {
                    chunk.Insert(0, (byte)((rest & 0x7F) | 0x80));
                }
                bytes.AddRange(chunk);
            }
            return bytes.ToArray();
        }

        private static string DecodeOid(byte[] bytes)
        {
            // Reverses EncodeOid: the first byte splits back into two arcs (0x2B gives 1.3), and
            // 7-bit groups add up until a byte with the high bit clear ends an arc.
            var parts = new List<long> { bytes[0] / 40, bytes[0] % 40 };
            long value = 0;
            foreach (byte b in bytes.Skip(1))
            {
                value = (value << 7) | (b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    parts.Add(value);
                    value = 0;
                }
            }
            return string.Join(".", parts);
        }

        private static byte[] EncodeInteger(int value)
        {
            // Reversing BitConverter's little-endian bytes gives the big-endian order that BER
            // expects.
            return BitConverter.GetBytes(value).Reverse().ToArray();
        }

        private static long DecodeInteger(byte[] value, bool signed)
        {
            // Starts from -1 for a negative signed value so that the shifts sign-extend. FF 38
            // gives -200 when signed and 65336 when not; empty content gives 0.
            long result = signed && value.Length > 0 && (value[0] & 0x80) != 0 ? -1 : 0;
            foreach (byte b in value)
            {
                result = (result << 8) | b;
            }
            return result;
        }

        private static byte[] Tlv(byte type, byte[] content)
        {
            var bytes = new List<byte> { type };
            // Lengths under 128 take one byte. Longer ones take 0x80 plus the byte count, then the
            // length big-endian without leading zeros, so 300 becomes 82 01 2C.
            if (content.Length < 0x80)
            {
                bytes.Add((byte)content.Length);
            }
            else
            {
                byte[] length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                bytes.Add((byte)(0x80 | length.Length));
                bytes.AddRange(length);
            }
            bytes.AddRange(content);
            return bytes.ToArray();
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        /// <summary>
        /// BER 读取：依次读出每个 TLV 的内容
        /// </summary>
        private class BerReader
        {
            private readonly byte[] data;
            private int position;

            public BerReader(byte[] data)
            {
                this.data = data;
            }

            public bool AtEnd => position >= data.Length;

            /// <summary>
            /// Each call uses up one TLV and moves position past it, reading the tag as a single
            /// byte; a truncated reply throws, and GetDataByOid catches it.
            /// </summary>
            public byte[] Read(out byte type)
            {
                if (AtEnd)
                {
                    throw new InvalidDataException("SNMP 应答不完整");
                }
                type = data[position++];
                int length = data[position++];
                if (length >= 0x80)
                {
                    int count = length & 0x7F;
                    length = 0;
                    for (int i = 0; i < count; i++)
                    {
                        length = (length << 8) | data[position++];
                    }
                }
                byte[] content = new byte[length];
                Array.Copy(data, position, content, 0, length);
                position += length;
                return content;
            }
        }
    }
}
