// Part of the SQL Server stand-in (see Program.cs): reading and writing TDS 7.4 messages and
// the data types that SqlClient sends and reads.
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>TYPE_INFO of a parameter or a column.</summary>
sealed class TypeInfo
{
    public byte Type;
    public int MaxLength;
    public byte Precision;
    public byte Scale;
    /// <summary>
    /// Result columns carry this one fixed collation, where SQL Server gives each column its own.
    /// </summary>
    public byte[] Collation = Tds.Collation;

    /// <summary>
    /// Only the (max) forms of nvarchar, varchar and varbinary are treated as PLP here; xml and
    /// user-defined types, which SQL Server also sends as PLP, are not supported.
    /// </summary>
    public bool IsPlp => MaxLength == 0xFFFF && (Type == Tds.NVarChar || Type == Tds.BigVarBinary || Type == Tds.BigVarChar);
}

static class Tds
{
    public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DateTimeN = 0x6F, DecimalN = 0x6A, NumericN = 0x6C,
        NVarChar = 0xE7, NChar = 0xEF, BigVarChar = 0xA7, BigChar = 0xAF, BigVarBinary = 0xA5, BigBinary = 0xAD,
        Variant = 0x62, Guid = 0x24, Null = 0x1F;

    // SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

    /// <summary>The length of the fixed-length types, which carry no length of their own.</summary>
    public static int FixedLength(byte type) => type switch
    {
        0x30 or 0x32 => 1,
        0x34 => 2,
        0x38 or 0x3B or 0x3A => 4,
        0x7F or 0x3E or 0x3D => 8,
        Null => 0,
        _ => -1
    };

    /// <summary>A value's bytes as the type gives them, without their length.</summary>
    public static object Decode(byte type, byte[] b, byte scale)
    {
        switch (type)
        {
            case IntN: case 0x30: case 0x34: case 0x38: case 0x7F:
                return b.Length switch { 1 => (object)b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case BitN: case 0x32:
                return b[0] != 0;
            case FltN: case 0x3B: case 0x3E:
                return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case DateTimeN: case 0x3D: case 0x3A:
                return b.Length == 4
                    ? BaseDate.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                    : BaseDate.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
            case DecimalN: case NumericN:
                return new decimal(BitConverter.ToInt32(b, 1), b.Length > 5 ? BitConverter.ToInt32(b, 5) : 0, b.Length > 9 ? BitConverter.ToInt32(b, 9) : 0, b[0] == 0, scale);
            case Guid:
                return new Guid(b);
            case NVarChar: case NChar:
                return Encoding.Unicode.GetString(b);
            case BigVarChar: case BigChar:
                // varchar bytes are read as Latin-1 whatever collation came with them, where SQL
                // Server uses the code page of that collation.
                return Encoding.Latin1.GetString(b);
            case BigVarBinary: case BigBinary:
                return b;
            default:
                // Types outside this switch, such as money, date, time and datetime2, are refused,
                // though SQL Server accepts them.
                throw new NotSupportedException($"TDS type 0x{type:X2} is not supported by the stand-in");
        }
    }

    /// <summary>The type a value is sent as, in a column or a sql_variant.</summary>
    public static TypeInfo TypeOf(Type type, byte scale)
    {
        // Unsigned MariaDB types go out as signed int or bigint, and any type not listed, TimeSpan
        // and Guid included, as nvarchar(max) text, so a reader gets a string where SQL Server's
        // own time or uniqueidentifier columns give TimeSpan or Guid.
        if (type == typeof(int) || type == typeof(short) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(ushort))
        {
            return new TypeInfo { Type = IntN, MaxLength = 4 };
        }
        if (type == typeof(long) || type == typeof(uint) || type == typeof(ulong))
        {
            return new TypeInfo { Type = IntN, MaxLength = 8 };
        }
        if (type == typeof(bool))
        {
            return new TypeInfo { Type = BitN, MaxLength = 1 };
        }
        if (type == typeof(double) || type == typeof(float))
        {
            return new TypeInfo { Type = FltN, MaxLength = 8 };
        }
        if (type == typeof(decimal))
        {
            return new TypeInfo { Type = DecimalN, MaxLength = 17, Precision = 38, Scale = scale };
        }
        if (type == typeof(DateTime))
        {
            return new TypeInfo { Type = DateTimeN, MaxLength = 8 };
        }
        if (type == typeof(byte[]))
        {
            return new TypeInfo { Type = BigVarBinary, MaxLength = 0xFFFF };
        }
        return new TypeInfo { Type = NVarChar, MaxLength = 0xFFFF };
    }

    /// <summary>The character and binary types, whose values have a two-byte length.</summary>
    public static bool HasShortLength(byte type) => type == NVarChar || type == NChar || type == BigVarChar || type == BigChar || type == BigVarBinary || type == BigBinary;

    public static byte ScaleOf(decimal value) => (byte)((decimal.GetBits(value)[3] >> 16) & 0xFF);
}

/// <summary>Reads a request's payload.</summary>
sealed class TdsReader
{
    readonly byte[] _data;
    public int Position;

    public TdsReader(byte[] data)
    {
        _data = data;
    }

    public bool AtEnd => Position >= _data.Length;
    public byte U8() => _data[Position++];
    public ushort U16() { ushort v = BitConverter.ToUInt16(_data, Position); Position += 2; return v; }
    public uint U32() { uint v = BitConverter.ToUInt32(_data, Position); Position += 4; return v; }
    public ulong U64() { ulong v = BitConverter.ToUInt64(_data, Position); Position += 8; return v; }
    public byte[] Bytes(int count) { byte[] v = _data.AsSpan(Position, count).ToArray(); Position += count; return v; }
    public string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));
    public string BVarChar() => Chars(U8());

    /// <summary>Skips ALL_HEADERS, which leads SQLBatch, RPC and transaction manager requests.</summary>
    public void SkipAllHeaders()
    {
        Position += (int)BitConverter.ToUInt32(_data, Position);
    }

    public TypeInfo ReadTypeInfo()
    {
        TypeInfo t = new TypeInfo { Type = U8() };
        switch (t.Type)
        {
            case Tds.DecimalN: case Tds.NumericN:
                t.MaxLength = U8();
                t.Precision = U8();
                t.Scale = U8();
                break;
            case Tds.NVarChar: case Tds.NChar: case Tds.BigVarChar: case Tds.BigChar:
                t.MaxLength = U16();
                t.Collation = Bytes(5);
                break;
            case Tds.BigVarBinary: case Tds.BigBinary:
                t.MaxLength = U16();
                break;
            case Tds.Variant:
                t.MaxLength = (int)U32();
                break;
            default:
                t.MaxLength = Tds.FixedLength(t.Type) >= 0 ? Tds.FixedLength(t.Type) : U8();
                break;
        }
        return t;
    }

    /// <summary>A value of the type, DBNull.Value for NULL.</summary>
    public object ReadValue(TypeInfo t)
    {
        if (t.Type == Tds.Variant)
        {
            int length = (int)U32();
            if (length == 0)
            {
                return DBNull.Value;
            }
            byte baseType = U8();
            int propLength = U8();
            byte scale = 0;
            if (baseType == Tds.DecimalN || baseType == Tds.NumericN)
            {
                U8();
                scale = U8();
            }
            else
            {
                Position += propLength;
            }
            return Tds.Decode(baseType, Bytes(length - 2 - propLength), scale);
        }
        if (t.IsPlp)
        {
            if (U64() == ulong.MaxValue)
            {
                return DBNull.Value;
            }
            MemoryStream chunks = new MemoryStream();
            for (uint chunk = U32(); chunk != 0; chunk = U32())
            {
                chunks.Write(Bytes((int)chunk));
            }
            return Tds.Decode(t.Type, chunks.ToArray(), 0);
        }
        int size;
        if (Tds.HasShortLength(t.Type))
        {
            size = U16();
            if (size == 0xFFFF)
            {
                return DBNull.Value;
            }
        }
        else
        {
            size = Tds.FixedLength(t.Type) >= 0 ? Tds.FixedLength(t.Type) : U8();
            if (size == 0)
            {
                return DBNull.Value;
            }
        }
        return Tds.Decode(t.Type, Bytes(size), t.Scale);
    }
}

/// <summary>Writes the tokens of a response.</summary>
sealed class TdsWriter
{
    readonly MemoryStream _buffer = new MemoryStream();

    public byte[] ToArray() => _buffer.ToArray();
    public void U8(byte v) => _buffer.WriteByte(v);
    public void U16(int v) => _buffer.Write(BitConverter.GetBytes((ushort)v));
    public void U32(uint v) => _buffer.Write(BitConverter.GetBytes(v));
    public void I32(int v) => _buffer.Write(BitConverter.GetBytes(v));
    public void U64(ulong v) => _buffer.Write(BitConverter.GetBytes(v));
    public void Bytes(byte[] v) => _buffer.Write(v);
    public void BVarChar(string s) { U8((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>A token with a two-byte length before its body.</summary>
    public void Token(byte token, Action<TdsWriter> body)
    {
        TdsWriter inner = new TdsWriter();
        body(inner);
        byte[] bytes = inner.ToArray();
        U8(token);
        U16(bytes.Length);
        Bytes(bytes);
    }

    /// <summary>ENVCHANGE; types 1 to 6 have text values, whose lengths count characters.</summary>
    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        int unit = type < 7 ? 2 : 1;
        Token(0xE3, w =>
        {
            w.U8(type);
            w.U8((byte)(newValue.Length / unit));
            w.Bytes(newValue);
            w.U8((byte)(oldValue.Length / unit));
            w.Bytes(oldValue);
        });
    }

    public void Error(int number, byte severity, string message)
    {
        Token(0xAA, w =>
        {
            w.I32(number);
            w.U8(1);
            w.U8(severity);
            w.USVarChar(message);
            w.BVarChar("");
            w.BVarChar("");
            w.I32(1);
        });
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public void Done(byte token, int status, int command, long rowCount)
    {
        U8(token);
        U16(status);
        U16(command);
        U64((ulong)rowCount);
    }

    public void TypeInfo(TypeInfo t)
    {
        U8(t.Type);
        switch (t.Type)
        {
            case Tds.DecimalN: case Tds.NumericN:
                U8((byte)t.MaxLength);
                U8(t.Precision);
                U8(t.Scale);
                break;
            case Tds.NVarChar: case Tds.NChar: case Tds.BigVarChar: case Tds.BigChar:
                U16(t.MaxLength);
                Bytes(t.Collation);
                break;
            case Tds.BigVarBinary: case Tds.BigBinary:
                U16(t.MaxLength);
                break;
            case Tds.Variant:
                U32((uint)t.MaxLength);
                break;
            default:
                if (Tds.FixedLength(t.Type) < 0)
                {
                    U8((byte)t.MaxLength);
                }
                break;
        }
    }

    /// <summary>A value in the given type; null or DBNull.Value for NULL.</summary>
    public void Value(TypeInfo t, object value)
    {
        bool isNull = value == null || value is DBNull;
        if (t.Type == Tds.Variant)
        {
            if (isNull)
            {
                U32(0);
                return;
            }
            TypeInfo baseType = Tds.TypeOf(value.GetType(), value is decimal d ? Tds.ScaleOf(d) : (byte)0);
            byte[] data = Data(baseType, value);
            byte[] props = baseType.Type switch
            {
                Tds.DecimalN => new byte[] { 38, baseType.Scale },
                Tds.NVarChar => Tds.Collation.Concat(BitConverter.GetBytes((ushort)8000)).ToArray(),
                Tds.BigVarBinary => BitConverter.GetBytes((ushort)8000),
                _ => Array.Empty<byte>()
            };
            // the fixed-length form of the base type: int, bigint, bit, float, datetime
            byte type = baseType.Type switch
            {
                Tds.IntN => data.Length == 4 ? (byte)0x38 : (byte)0x7F,
                Tds.BitN => 0x32,
                Tds.FltN => 0x3E,
                Tds.DateTimeN => 0x3D,
                _ => baseType.Type
            };
            U32((uint)(2 + props.Length + data.Length));
            U8(type);
            U8((byte)props.Length);
            Bytes(props);
            Bytes(data);
            return;
        }
        if (t.IsPlp)
        {
            if (isNull)
            {
                U64(ulong.MaxValue);
                return;
            }
            byte[] data = Data(t, value);
            U64((ulong)data.Length);
            if (data.Length > 0)
            {
                U32((uint)data.Length);
                Bytes(data);
            }
            U32(0);
            return;
        }
        bool shortLength = Tds.HasShortLength(t.Type);
        if (isNull)
        {
            if (shortLength)
            {
                U16(0xFFFF);
            }
            else
            {
                U8(0);
            }
            return;
        }
        byte[] bytes = Data(t, value);
        if (shortLength)
        {
            U16(bytes.Length);
        }
        else if (Tds.FixedLength(t.Type) < 0)
        {
            U8((byte)bytes.Length);
        }
        Bytes(bytes);
    }

    /// <summary>A value's bytes in the type, without their length.</summary>
    static byte[] Data(TypeInfo t, object value)
    {
        switch (t.Type)
        {
            case Tds.IntN: case 0x38: case 0x7F:
                return t.MaxLength == 8 ? BitConverter.GetBytes(Convert.ToInt64(value)) : t.MaxLength == 2 ? BitConverter.GetBytes(Convert.ToInt16(value)) : t.MaxLength == 1 ? new[] { Convert.ToByte(value) } : BitConverter.GetBytes(Convert.ToInt32(value));
            case Tds.BitN: case 0x32:
                return new[] { Convert.ToBoolean(value) ? (byte)1 : (byte)0 };
            case Tds.FltN: case 0x3E:
                return t.MaxLength == 4 ? BitConverter.GetBytes(Convert.ToSingle(value)) : BitConverter.GetBytes(Convert.ToDouble(value));
            case Tds.DateTimeN: case 0x3D:
                DateTime time = Convert.ToDateTime(value);
                int days = (time.Date - new DateTime(1900, 1, 1)).Days;
                uint ticks = (uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3);
                return BitConverter.GetBytes(days).Concat(BitConverter.GetBytes(ticks)).ToArray();
            case Tds.DecimalN: case Tds.NumericN:
                // Values are rounded to the column's scale and always sent in the 17-byte form of
                // precision 38, where SQL Server uses the length that the column's declared
                // precision calls for.
                decimal number = Math.Round(Convert.ToDecimal(value), t.Scale);
                int[] bits = decimal.GetBits(number);
                BigInteger mantissa = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
                mantissa *= BigInteger.Pow(10, t.Scale - Tds.ScaleOf(number));
                byte[] digits = new byte[16];
                mantissa.ToByteArray(true).CopyTo(digits, 0);
                return new[] { number < 0 ? (byte)0 : (byte)1 }.Concat(digits).ToArray();
            case Tds.BigVarBinary: case Tds.BigBinary:
                return (byte[])value;
            case Tds.BigVarChar: case Tds.BigChar:
                return Encoding.Latin1.GetBytes(Convert.ToString(value));
            default:
                return Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
