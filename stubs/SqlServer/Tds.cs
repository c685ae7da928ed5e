// Stand-in for Microsoft SQL Server: the TDS wire format (packets, tokens, type info and values)
// for the part of TDS 7.2 that System.Data.SqlClient uses against this program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// A request or response: the packets of one message joined.
    /// </summary>
    public class TdsMessage
    {
        public byte Type;
        public bool ResetConnection;
        public byte[] Data;
    }

    public class TdsStream
    {
        private readonly Stream stream;

        public int PacketSize = 4096;

        public TdsStream(Stream stream)
        {
            this.stream = stream;
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Reads the packets of one message; null when the client has gone.
        /// </summary>
        public TdsMessage Read()
        {
            TdsMessage message = null;
            MemoryStream data = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header, 8))
                {
                    return null;
                }
                int length = (header[2] << 8) | header[3];
                byte[] payload = new byte[length - 8];
                if (!ReadExactly(payload, payload.Length))
                {
                    return null;
                }
                if (message == null)
                {
                    message = new TdsMessage { Type = header[0], ResetConnection = (header[1] & 0x08) != 0 };
                }
                data.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                {
                    message.Data = data.ToArray();
                    return message;
                }
            }
        }

        /// <summary>
        /// Sends a message in packets of the negotiated size.
        /// </summary>
        public void Write(byte type, byte[] data)
        {
            int chunk = PacketSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n >= data.Length;
                byte[] packet = new byte[n + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                // Bytes 4 to 7 of the header are never set, so the SPID is always 0 in this stub,
                // unlike SQL Server, which puts the session's SPID in bytes 4 and 5 of each packet
                // it sends.
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            }
            while (offset < data.Length);
            stream.Flush();
        }
    }

    /// <summary>
    /// The TDS types this program reads and writes.
    /// </summary>
    public enum TdsType : byte
    {
        Null = 0x1F,
        Image = 0x22,
        Text = 0x23,
        GuidN = 0x24,
        IntN = 0x26,
        Int1 = 0x30,
        Bit = 0x32,
        Int2 = 0x34,
        Int4 = 0x38,
        DateTime4 = 0x3A,
        Float4 = 0x3B,
        Money = 0x3C,
        DateTime = 0x3D,
        Float8 = 0x3E,
        NText = 0x63,
        BitN = 0x68,
        DecimalN = 0x6A,
        NumericN = 0x6C,
        FloatN = 0x6D,
        MoneyN = 0x6E,
        DateTimeN = 0x6F,
        Int8 = 0x7F,
        BigVarBinary = 0xA5,
        BigVarChar = 0xA7,
        BigBinary = 0xAD,
        BigChar = 0xAF,
        NVarChar = 0xE7,
        NChar = 0xEF
    }

    /// <summary>
    /// A column's or parameter's TYPE_INFO.
    /// </summary>
    public class TypeInfo
    {
        /// <summary>
        /// Every nvarchar column, parameter and return value this stub writes carries this one
        /// fixed collation, whereas SQL Server sends the collation of each column or value.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public TdsType Type;
        public int Length;
        public byte Precision;
        public byte Scale;

        public bool IsPlp
        {
            get { return (Type == TdsType.NVarChar || Type == TdsType.BigVarBinary || Type == TdsType.BigVarChar) && Length == 0xFFFF; }
        }

        public static TypeInfo Int(int length)
        {
            return new TypeInfo { Type = TdsType.IntN, Length = length };
        }

        public static TypeInfo NVarChar(bool max)
        {
            return new TypeInfo { Type = TdsType.NVarChar, Length = max ? 0xFFFF : 8000 };
        }

        public static TypeInfo VarBinary(bool max)
        {
            return new TypeInfo { Type = TdsType.BigVarBinary, Length = max ? 0xFFFF : 8000 };
        }

        public static TypeInfo Decimal(byte scale)
        {
            // Precision is always 38 in this stub; SQL Server reports the precision the column was
            // declared with, such as 18 for a decimal declared without one.
            return new TypeInfo { Type = TdsType.DecimalN, Length = 17, Precision = 38, Scale = scale };
        }

        /// <summary>
        /// The type of a column declared in SQLite with a SQL Server type name.
        /// </summary>
        public static TypeInfo FromDeclared(string declared)
        {
            string d = (declared ?? "").Trim().ToLowerInvariant();
            bool max = d.Contains("(max)");
            string name = d.Split('(', ' ')[0];
            switch (name)
            {
                case "int":
                case "integer":
                    return Int(4);
                case "bigint":
                    return Int(8);
                case "smallint":
                    return Int(2);
                case "tinyint":
                    return Int(1);
                case "bit":
                    return new TypeInfo { Type = TdsType.BitN, Length = 1 };
                case "float":
                case "real":
                case "double":
                    // A real column gets an 8-byte float here, while SQL Server sends real as a
                    // 4-byte FLTN.
                    return new TypeInfo { Type = TdsType.FloatN, Length = 8 };
                case "decimal":
                case "numeric":
                // Money becomes a decimal with scale 0 here unless the declaration names a scale,
                // whereas SQL Server sends money as MONEYN, an 8-byte count of ten-thousandths.
                case "money":
                    string[] ps = d.Contains(",") ? d.Split('(', ',', ')') : null;
                    return Decimal(ps != null ? byte.Parse(ps[2].Trim(), CultureInfo.InvariantCulture) : (byte)0);
                case "datetime":
                case "smalldatetime":
                case "date":
                    return new TypeInfo { Type = TdsType.DateTimeN, Length = 8 };
                case "uniqueidentifier":
                    return new TypeInfo { Type = TdsType.GuidN, Length = 16 };
                case "varbinary":
                case "binary":
                case "image":
                case "blob":
                case "timestamp":
                case "rowversion":
                    // Timestamp and rowversion become varbinary(8000) in this stub, while SQL
                    // Server sends them as binary(8).
                    return VarBinary(max || name == "image" || name == "blob");
                case "":
                    return null;
                default:
                    return NVarChar(max || name == "ntext" || name == "text");
            }
        }

        public static TypeInfo Read(BinaryReader r)
        {
            TypeInfo t = new TypeInfo { Type = (TdsType)r.ReadByte() };
            switch (t.Type)
            {
                case TdsType.Int1:
                case TdsType.Bit:
                    t.Length = 1;
                    break;
                case TdsType.Int2:
                    t.Length = 2;
                    break;
                case TdsType.Int4:
                case TdsType.DateTime4:
                case TdsType.Float4:
                    t.Length = 4;
                    break;
                case TdsType.Int8:
                case TdsType.DateTime:
                case TdsType.Float8:
                case TdsType.Money:
                    t.Length = 8;
                    break;
                case TdsType.Null:
                    break;
                case TdsType.GuidN:
                case TdsType.IntN:
                case TdsType.BitN:
                case TdsType.FloatN:
                case TdsType.MoneyN:
                case TdsType.DateTimeN:
                    t.Length = r.ReadByte();
                    break;
                case TdsType.DecimalN:
                case TdsType.NumericN:
                    t.Length = r.ReadByte();
                    t.Precision = r.ReadByte();
                    t.Scale = r.ReadByte();
                    break;
                case TdsType.BigVarBinary:
                case TdsType.BigBinary:
                    t.Length = r.ReadUInt16();
                    break;
                case TdsType.NVarChar:
                case TdsType.NChar:
                case TdsType.BigVarChar:
                case TdsType.BigChar:
                    t.Length = r.ReadUInt16();
                    r.ReadBytes(5);
                    break;
                case TdsType.NText:
                case TdsType.Text:
                    t.Length = r.ReadInt32();
                    r.ReadBytes(5);
                    break;
                case TdsType.Image:
                    t.Length = r.ReadInt32();
                    break;
                default:
                    throw new NotSupportedException("TDS type 0x" + ((byte)t.Type).ToString("X2") + " is not supported");
            }
            return t;
        }

        public void Write(BinaryWriter w)
        {
            w.Write((byte)Type);
            // This stub can write only these six types and throws on any other, while SQL Server
            // can describe every type its columns have.
            switch (Type)
            {
                case TdsType.Int4:
                    break;
                case TdsType.IntN:
                case TdsType.BitN:
                case TdsType.FloatN:
                case TdsType.DateTimeN:
                case TdsType.GuidN:
                    w.Write((byte)Length);
                    break;
                case TdsType.DecimalN:
                    w.Write((byte)Length);
                    w.Write(Precision);
                    w.Write(Scale);
                    break;
                case TdsType.BigVarBinary:
                    w.Write((ushort)Length);
                    break;
                case TdsType.NVarChar:
                    w.Write((ushort)Length);
                    w.Write(Collation);
                    break;
                default:
                    throw new NotSupportedException("Cannot write TDS type " + Type);
            }
        }

        private static byte[] ReadPlp(BinaryReader r)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream data = new MemoryStream();
            for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
            {
                data.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
            }
            return data.ToArray();
        }

        /// <summary>
        /// Reads a value of this type: long, double, decimal, string, byte[], DateTime, or null.
        /// </summary>
        public object ReadValue(BinaryReader r)
        {
            byte[] bytes;
            switch (Type)
            {
                case TdsType.Null:
                    return null;
                case TdsType.Int1:
                    return (long)r.ReadByte();
                case TdsType.Bit:
                    return (long)r.ReadByte();
                case TdsType.Int2:
                    return (long)r.ReadInt16();
                case TdsType.Int4:
                    return (long)r.ReadInt32();
                case TdsType.Int8:
                    return r.ReadInt64();
                case TdsType.Float8:
                    return r.ReadDouble();
                case TdsType.Float4:
                    return (double)r.ReadSingle();
                case TdsType.DateTime:
                    return ReadDateTime(r, 8);
                case TdsType.DateTime4:
                    return ReadDateTime(r, 4);
                case TdsType.Money:
                    return ReadMoney(r, 8);
            }

            if (IsPlp)
            {
                bytes = ReadPlp(r);
            }
            else if (Type == TdsType.NText || Type == TdsType.Text || Type == TdsType.Image)
            {
                int textPointer = r.ReadByte();
                if (textPointer == 0)
                {
                    return null;
                }
                r.ReadBytes(textPointer + 8);
                bytes = r.ReadBytes(r.ReadInt32());
            }
            else if (Type == TdsType.NVarChar || Type == TdsType.NChar || Type == TdsType.BigVarChar ||
                     Type == TdsType.BigChar || Type == TdsType.BigVarBinary || Type == TdsType.BigBinary)
            {
                int length = r.ReadUInt16();
                bytes = length == 0xFFFF ? null : r.ReadBytes(length);
            }
            else
            {
                int length = r.ReadByte();
                if (length == 0)
                {
                    return null;
                }
                switch (Type)
                {
                    case TdsType.IntN:
                        return length == 1 ? r.ReadByte() : length == 2 ? r.ReadInt16() : length == 4 ? r.ReadInt32() : r.ReadInt64();
                    case TdsType.BitN:
                        return (long)r.ReadByte();
                    case TdsType.FloatN:
                        return length == 4 ? r.ReadSingle() : r.ReadDouble();
                    case TdsType.DateTimeN:
                        return ReadDateTime(r, length);
                    case TdsType.MoneyN:
                        return ReadMoney(r, length);
                    case TdsType.GuidN:
                        return new Guid(r.ReadBytes(16)).ToString();
                    default:
                        bool positive = r.ReadByte() == 1;
                        byte[] magnitude = r.ReadBytes(length - 1);
                        decimal value = 0;
                        for (int i = magnitude.Length - 1; i >= 0; i--)
                        {
                            value = value * 256 + magnitude[i];
                        }
                        for (int i = 0; i < Scale; i++)
                        {
                            value /= 10;
                        }
                        return positive ? value : -value;
                }
            }

            if (bytes == null)
            {
                return null;
            }
            if (Type == TdsType.BigVarBinary || Type == TdsType.BigBinary || Type == TdsType.Image)
            {
                return bytes;
            }
            if (Type == TdsType.BigVarChar || Type == TdsType.BigChar || Type == TdsType.Text)
            {
                return Encoding.GetEncoding(1252).GetString(bytes);
            }
            return Encoding.Unicode.GetString(bytes);
        }

        private static DateTime ReadDateTime(BinaryReader r, int length)
        {
            if (length == 4)
            {
                ushort days = r.ReadUInt16();
                ushort minutes = r.ReadUInt16();
                return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
            }
            int d = r.ReadInt32();
            uint ticks = r.ReadUInt32();
            return new DateTime(1900, 1, 1).AddDays(d).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
        }

        private static decimal ReadMoney(BinaryReader r, int length)
        {
            long value = length == 4 ? r.ReadInt32() : ((long)r.ReadInt32() << 32) | r.ReadUInt32();
            return value / 10000m;
        }

        /// <summary>
        /// Writes a value (as SQLite gives it: long, double, string, byte[], or null) in this type.
        /// </summary>
        public void WriteValue(BinaryWriter w, object value)
        {
            if (value == null || value is DBNull)
            {
                if (IsPlp)
                {
                    w.Write(ulong.MaxValue);
                }
                else if (Type == TdsType.NVarChar || Type == TdsType.BigVarBinary)
                {
                    w.Write((ushort)0xFFFF);
                }
                else
                {
                    w.Write((byte)0);
                }
                return;
            }

            switch (Type)
            {
                case TdsType.Int4:
                    w.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    break;
                case TdsType.IntN:
                    long l = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    w.Write((byte)Length);
                    if (Length == 1) w.Write((byte)l);
                    else if (Length == 2) w.Write((short)l);
                    else if (Length == 4) w.Write((int)l);
                    else w.Write(l);
                    break;
                case TdsType.BitN:
                    w.Write((byte)1);
                    w.Write((byte)(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0));
                    break;
                case TdsType.FloatN:
                    w.Write((byte)8);
                    w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case TdsType.DateTimeN:
                    DateTime dt = value is DateTime ? (DateTime)value : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
                    TimeSpan since = dt - new DateTime(1900, 1, 1);
                    w.Write((byte)8);
                    w.Write((int)Math.Floor(since.TotalDays));
                    w.Write((uint)Math.Round((since - TimeSpan.FromDays(Math.Floor(since.TotalDays))).TotalMilliseconds * 0.3));
                    break;
                case TdsType.GuidN:
                    w.Write((byte)16);
                    w.Write(Guid.Parse(value.ToString()).ToByteArray());
                    break;
                case TdsType.DecimalN:
                    decimal dec = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    for (int i = 0; i < Scale; i++)
                    {
                        dec *= 10;
                    }
                    dec = Math.Round(dec);
                    w.Write((byte)17);
                    w.Write((byte)(dec >= 0 ? 1 : 0));
                    int[] bits = decimal.GetBits(Math.Abs(dec));
                    w.Write(bits[0]);
                    w.Write(bits[1]);
                    w.Write(bits[2]);
                    w.Write(0);
                    break;
                default:
                    byte[] bytes = Type == TdsType.BigVarBinary
                        ? (value as byte[] ?? Encoding.UTF8.GetBytes(value.ToString()))
                        : Encoding.Unicode.GetBytes(value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture));
                    if (IsPlp)
                    {
                        w.Write((ulong)bytes.Length);
                        if (bytes.Length > 0)
                        {
                            w.Write((uint)bytes.Length);
                            w.Write(bytes);
                        }
                        w.Write((uint)0);
                    }
                    else
                    {
                        w.Write((ushort)bytes.Length);
                        w.Write(bytes);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Writes the tokens of a response.
    /// </summary>
    public class TokenWriter
    {
        public const ushort DoneMore = 0x01;
        public const ushort DoneError = 0x02;
        public const ushort DoneCount = 0x10;
        public const ushort DoneAttention = 0x20;

        private readonly MemoryStream buffer = new MemoryStream();
        public readonly BinaryWriter W;

        public TokenWriter()
        {
            W = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            W.Flush();
            return buffer.ToArray();
        }

        public static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        public static void UsVarChar(BinaryWriter w, string s)
        {
            w.Write((ushort)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>
        /// Writes a token whose body starts with its length (ushort)
        /// </summary>
        private void Sized(byte token, Action<BinaryWriter> body)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter b = new BinaryWriter(m);
            body(b);
            b.Flush();
            W.Write(token);
            W.Write((ushort)m.Length);
            W.Write(m.ToArray());
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Sized(0xE3, b => { b.Write(type); BVarChar(b, newValue); BVarChar(b, oldValue); });
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            Sized(0xE3, b => { b.Write(type); b.Write((byte)newValue.Length); b.Write(newValue); b.Write((byte)oldValue.Length); b.Write(oldValue); });
        }

        public void LoginAck()
        {
            Sized(0xAD, b =>
            {
                b.Write((byte)1);
                // The TDS version, server name and program version in this LOGINACK are fixed
                // values, whereas SQL Server reports the version it negotiated and its own product
                // version.
                b.Write(new byte[] { 0x72, 0x09, 0x00, 0x02 });
                BVarChar(b, "Microsoft SQL Server");
                b.Write(new byte[] { 9, 0, 0x0F, 0xA0 });
            });
        }

        public void Error(int number, string message, string server)
        {
            Sized(0xAA, b =>
            {
                // The state is always 1, the class always 16, the procedure name empty and the
                // line number 1 in this stub, whereas SQL Server sends the actual state, severity,
                // procedure and line of each error.
                b.Write(number);
                b.Write((byte)1);
                b.Write((byte)16);
                UsVarChar(b, message);
                BVarChar(b, server);
                BVarChar(b, "");
                b.Write(1);
            });
        }

        public void Done(byte token, ushort status, ushort command, long rowCount)
        {
            W.Write(token);
            W.Write(status);
            W.Write(command);
            W.Write(rowCount);
        }

        public void ColMetadata(IList<ResultColumn> columns)
        {
            W.Write((byte)0x81);
            W.Write((ushort)columns.Count);
            foreach (ResultColumn c in columns)
            {
                W.Write(0);
                W.Write((ushort)(c.Identity ? 0x0010 : 0x0009));
                c.Type.Write(W);
                BVarChar(W, c.Name);
            }
        }

        public void Row(IList<ResultColumn> columns, object[] values)
        {
            W.Write((byte)0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                columns[i].Type.WriteValue(W, values[i]);
            }
        }

        public void ReturnStatus(int status)
        {
            W.Write((byte)0x79);
            W.Write(status);
        }

        public void ReturnValue(int ordinal, string name, TypeInfo type, object value)
        {
            W.Write((byte)0xAC);
            W.Write((ushort)ordinal);
            BVarChar(W, name);
            W.Write((byte)0x01);
            W.Write(0);
            W.Write((ushort)0x0009);
            type.Write(W);
            type.WriteValue(W, value);
        }
    }

    /// <summary>
    /// A column of a result set.
    /// </summary>
    public class ResultColumn
    {
        public string Name;
        public TypeInfo Type;
        public bool Identity;
    }
}
