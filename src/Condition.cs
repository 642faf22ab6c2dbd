using System;
using System.Globalization;

/// <summary>
/// One typed value: a filter value sent to the engine, or a field value read from a Cursor.
/// </summary>
public sealed class Condition
{
    private readonly BinaryStream.ValueKind kind;
    public readonly object Value;

    public Condition(BinaryStream.ValueKind kind, object value)
    {
        this.kind = kind;
        Value = value;
    }

    public static Condition azk(string value)
    {
        return new Condition(BinaryStream.ValueKind.String, value);
    }

    public BinaryStream.ValueKind ayx() { return kind; }
    public short ayy() { return Convert.ToInt16(Value); }
    public int ayz() { return Convert.ToInt32(Value); }
    public long aza() { return Convert.ToInt64(Value); }
    public string azb() { return Value == null ? null : Convert.ToString(Value, CultureInfo.InvariantCulture); }
    public bool azc() { return Convert.ToBoolean(Value); }
    public double azd() { return Convert.ToDouble(Value); }
    public TimeSpan aze() { return (TimeSpan)Value; }
    public DateTime azf() { return Convert.ToDateTime(Value); }
    public byte[] aks() { return (byte[])Value; }

    /// <summary>The value as an SQL literal: quoted text with doubled quotes, NULL for no value.</summary>
    public string azo()
    {
        switch (kind)
        {
            case BinaryStream.ValueKind.Null: return "NULL";
            case BinaryStream.ValueKind.String: return "'" + azb().Replace("'", "''") + "'";
            case BinaryStream.ValueKind.Boolean: return azc() ? "1" : "0";
            case BinaryStream.ValueKind.DateTime: return "'" + azf().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            case BinaryStream.ValueKind.Time: return "'" + aze().ToString("c", CultureInfo.InvariantCulture) + "'";
            case BinaryStream.ValueKind.Binary: return "0x" + BitConverter.ToString(aks()).Replace("-", "");
            default: return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }
}
