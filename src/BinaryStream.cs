/*
 * Builds one request for the native engine in memory, passes it to NativeBridge.Acquire and
 * decodes the reply. The constructor writes a length placeholder and four header values, and Write
 * calls append the payload. Send patches the length, copies the bytes to unmanaged memory and
 * replaces the reader with one over the reply. The Read calls work only after Send, and each takes
 * the next kind byte and its data, so they must follow the engine's order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// One request to the native engine and its reply. Every value goes on the wire as a kind byte
/// followed by its data (little-endian; strings and byte arrays with an int32 length, -1 for null).
/// A buffer is an int32 total length and then the values. The request starts with the command
/// name, the session, the payload and the closing flag.
/// </summary>
public sealed class BinaryStream
{
    /// <summary>
    /// The byte values follow declaration order, Null 0 to Time 11, and travel on the wire, so
    /// reordering or inserting members changes the format.
    /// </summary>
    public enum ValueKind : byte { Null, String, Int32, Int64, Int16, Byte, Boolean, Double, DateTime, UInt32, Binary, Time }

    private readonly NativeBridge bridge;
    private readonly MemoryStream output = new MemoryStream();
    private readonly BinaryWriter writer;
    private BinaryReader reader;

    public BinaryStream(NativeBridge bridge, byte[] session, byte[] payload, string name, bool isDispose)
    {
        this.bridge = bridge;
        writer = new BinaryWriter(output);
        // Reserves four length bytes that Send overwrites once the full size is known.
        writer.Write(0);
        Write(name);
        Write(session);
        Write(payload);
        Write(isDispose);
    }

    private void Kind(ValueKind kind) { writer.Write((byte)kind); }

    public void Write(string value)
    {
        // A null string goes out as a lone Null kind byte with no length after it.
        if (value == null) { WriteNull(); return; }
        Kind(ValueKind.String);
        // The length is the UTF-8 byte count, not the character count: "é" takes two bytes.
        byte[] data = Encoding.UTF8.GetBytes(value);
        writer.Write(data.Length);
        writer.Write(data);
    }
    public void Write(int value) { Kind(ValueKind.Int32); writer.Write(value); }
    public void Write(long value) { Kind(ValueKind.Int64); writer.Write(value); }
    public void Write(short value) { Kind(ValueKind.Int16); writer.Write(value); }
    public void Write(byte value) { Kind(ValueKind.Byte); writer.Write(value); }
    public void Write(bool value) { Kind(ValueKind.Boolean); writer.Write(value ? (byte)1 : (byte)0); }
    public void Write(double value) { Kind(ValueKind.Double); writer.Write(value); }
    public void Write(DateTime value) { Kind(ValueKind.DateTime); writer.Write(value.Ticks); }
    public void Write(uint value) { Kind(ValueKind.UInt32); writer.Write(value); }
    public void WriteTime(DateTime value) { Kind(ValueKind.Time); writer.Write(value.Ticks); }
    public void WriteNull() { Kind(ValueKind.Null); }

    public void Write(byte[] value)
    {
        if (value == null) { WriteNull(); return; }
        Kind(ValueKind.Binary);
        writer.Write(value.Length);
        writer.Write(value);
    }

    /// <summary>
    /// Sends the request through the bridge and keeps a copy of the reply for the read calls.
    /// </summary>
    public void Send()
    {
        writer.Flush();
        byte[] data = output.ToArray();
        // Example: a 40-byte request gets 40, little-endian, in its first four bytes, and that
        // count includes those four bytes.
        BitConverter.GetBytes(data.Length).CopyTo(data, 0);
        IntPtr request = Marshal.AllocHGlobal(data.Length);
        try
        {
            Marshal.Copy(data, 0, request, data.Length);
            // Acquire returns unmanaged memory holding the reply, or a zero pointer for none; the
            // reply's first int32 is its total length and sizes the copy.
            IntPtr reply = bridge.Acquire(request);
            byte[] answer = new byte[0];
            if (reply != IntPtr.Zero)
            {
                answer = new byte[Marshal.ReadInt32(reply)];
                Marshal.Copy(reply, answer, 0, answer.Length);
                // The copy into managed memory comes before Release, so later reads never touch
                // released memory.
                bridge.Release(reply);
            }
            reader = new BinaryReader(new MemoryStream(answer));
            // Skips the reply's length header so reads start at the first value; a zero pointer
            // leaves an empty reader.
            if (answer.Length >= 4) reader.ReadInt32();
        }
        finally
        {
            // Runs even when Acquire throws.
            Marshal.FreeHGlobal(request);
        }
    }

    /// <summary>Reads the next reply value of any kind.</summary>
    public Condition ReadValue()
    {
        ValueKind kind = (ValueKind)reader.ReadByte();
        switch (kind)
        {
            case ValueKind.String: return new Condition(kind, Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32())));
            case ValueKind.Int32: return new Condition(kind, reader.ReadInt32());
            case ValueKind.Int64: return new Condition(kind, reader.ReadInt64());
            case ValueKind.Int16: return new Condition(kind, reader.ReadInt16());
            case ValueKind.Byte: return new Condition(kind, reader.ReadByte());
            case ValueKind.Boolean: return new Condition(kind, reader.ReadByte() != 0);
            case ValueKind.Double: return new Condition(kind, reader.ReadDouble());
            case ValueKind.DateTime: return new Condition(kind, new DateTime(reader.ReadInt64()));
            // Time ticks become the span past 2000-01-01: ticks for 2000-01-01 08:30 give
            // 08:30:00.
            case ValueKind.Time: return new Condition(kind, new DateTime(reader.ReadInt64()) - new DateTime(2000, 1, 1));
            case ValueKind.UInt32: return new Condition(kind, reader.ReadUInt32());
            case ValueKind.Binary: return new Condition(kind, reader.ReadBytes(reader.ReadInt32()));
            // Null and any unknown kind byte consume nothing more and both give a Null value.
            default: return new Condition(ValueKind.Null, null);
        }
    }

    public string ReadString() { return ReadValue().AsString(); }
    public int ReadInt32() { return ReadValue().AsInt32(); }
    public byte ReadByte() { return Convert.ToByte(ReadValue().Value); }
    public long ReadInt64() { return ReadValue().AsInt64(); }
    public uint ReadUInt32() { return Convert.ToUInt32(ReadValue().Value); }
    public byte[] ReadBytes() { return ReadValue().AsBytes(); }
    public bool ReadBoolean() { return ReadValue().AsBoolean(); }
}
