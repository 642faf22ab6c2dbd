/*
 * Pairs a value with the wire kind it arrived as or will be sent as, so one type carries reply
 * fields read by BinaryStream and filter values parsed by DataAccess, and renders either as an SQL
 * literal.
 */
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

    public static Condition FromString(string value)
    {
        return new Condition(BinaryStream.ValueKind.String, value);
    }

    public BinaryStream.ValueKind GetKind() { return kind; }
    public short AsInt16() { return Convert.ToInt16(Value); }
    public int AsInt32() { return Convert.ToInt32(Value); }
    public long AsInt64() { return Convert.ToInt64(Value); }
    /// <summary>
    /// Invariant culture keeps the text culture-neutral, and a null Value stays null.
    /// </summary>
    public string AsString() { return Value == null ? null : Convert.ToString(Value, CultureInfo.InvariantCulture); }
    public bool AsBoolean() { return Convert.ToBoolean(Value); }
    public double AsDouble() { return Convert.ToDouble(Value); }
    /// <summary>
    /// Works only for values read as Time, whose Value is a TimeSpan; other kinds fail the cast.
    /// </summary>
    public TimeSpan AsTimeSpan() { return (TimeSpan)Value; }
    public DateTime AsDateTime() { return Convert.ToDateTime(Value); }
    public byte[] AsBytes() { return (byte[])Value; }

    /// <summary>The value as an SQL literal: quoted text with doubled quotes, NULL for no value.</summary>
    public string ToSqlLiteral()
    {
        switch (kind)
        {
            case BinaryStream.ValueKind.Null: return "NULL";
            // Example: it's becomes 'it''s'.
            case BinaryStream.ValueKind.String: return "'" + AsString().Replace("'", "''") + "'";
            case BinaryStream.ValueKind.Boolean: return AsBoolean() ? "1" : "0";
            case BinaryStream.ValueKind.DateTime: return "'" + AsDateTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            case BinaryStream.ValueKind.Time: return "'" + AsTimeSpan().ToString("c", CultureInfo.InvariantCulture) + "'";
            // Hex digits with the dashes removed: bytes 0A and FF give 0x0AFF.
            case BinaryStream.ValueKind.Binary: return "0x" + BitConverter.ToString(AsBytes()).Replace("-", "");
            // Numeric kinds land here, so a Double 2.5 gives 2.5 in every culture, never 2,5.
            default: return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }
}
