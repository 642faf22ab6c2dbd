/*
 * Turns each engine command into one exchange on a BinaryStream. CreateCommand opens a channel
 * from the bridge with the stored key, the method writes its inputs, Send follows, and any reply
 * is read from the same stream afterwards. The private Write overloads nest: argument lists write
 * per-item kinds and, for arguments, a count-prefixed condition list whose values each go through
 * the Condition overload. OpenCursor and ReadRecord depart from read-after-send: one leaves the
 * stream to a Cursor, the other reads from a stream the caller passes.
 */
using System;

/// <summary>
/// Sends commands to the native engine over channels from NativeBridge. Each method creates a
/// request, writes its fields, calls Send and then reads the reply. Fields on both sides must stay
/// in the order written here.
/// </summary>
public class RecordGateway {
    private readonly NativeBridge                  bridge;
    /// <summary>
    /// Passed to the bridge with every command this gateway creates.
    /// </summary>
    private readonly byte[]                        key;
    public bool                                    IsActive;

    public RecordGateway (NativeBridge bridge, byte[] key) {
        this.bridge = bridge;
        this.key = key;
    }

    public int GetCount ()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507073), false);
        request.Send();
        return request.ReadInt32();
    }

    public void SetCount(int value)
    {
        // SetCount, Restart, Pause, Commit, Rollback and Flush read no reply after Send.
        BinaryStream request = CreateCommand(StringTable.wd(1285507108), false);
        request.Write(value);
        request.Send();
    }

    public void Restart()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507187), false);
        request.Send();
    }

    public void Pause()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507169), false);
        request.Send();
    }
    
    public RecordList ReadRecords()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507228), false);
        request.Send();
        // The reply is a uint count followed by that many entries, each a string and then three
        // category bytes, in that order.
        uint num = request.ReadUInt32();
        RecordList list = new RecordList();
        list.Capacity = (int)num;
        // i is widened to long so the comparison with the unsigned count is made in 64 bits.
        for (int i = 0; i < (long)(ulong)num; i++)
        {
            string name = request.ReadString();
            Category primary = (Category)request.ReadByte();
            Category secondary = (Category)request.ReadByte();
            Category tertiary = (Category)request.ReadByte();
            ColumnInfo item = new ColumnInfo(name, primary, secondary, tertiary);
            list.Add(item);
        }
        return list;
    }
    
    public RowList ReadEntries(string name)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507209), false);
        request.Write(name);
        request.Send();
        // Each entry is a string, a kind byte and a 64-bit size that is narrowed to int.
        uint num = request.ReadUInt32();
        RowList result = new RowList();
        result.Capacity = (int)num;
        for (int i = 0; i < (long)(ulong)num; i++)
        {
            string entryName = request.ReadString();
            ParamKind kind = (ParamKind)request.ReadByte();
            int size = (int)request.ReadInt64();
            Descriptor value = new Descriptor(entryName, kind, size);
            result.Add(value);
        }
        return result;
    }

    public void Commit()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507235), false);
        request.Send();
    }

    public void Rollback()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507292), false);
        request.Send();
    }

    public void Flush()
    {
        // Flush is the only command here that passes true for isDispose.
        BinaryStream request = CreateCommand(StringTable.wd(1285507316), true);
        request.Send();
    }

    public bool ExecuteCheck(string sql, ArgumentList arguments)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507306), false);
        request.Write(sql);
        // A null argument list is sent as a zero count, so callers may pass null.
        Write(request, arguments);
        request.Send();
        bool value = request.ReadBoolean();
        return value;
    }

    public int ExecuteWrite(string sql, ArgumentList arguments)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507847), false);
        request.Write(sql);
        Write(request, arguments);
        request.Send();
        // This reply is read as Int64 and narrowed, while ExecuteUpdate and ExecuteScalar read
        // Int32. Each read width must match what the engine sends for that command.
        int value = (int)request.ReadInt64();
        return value;
    }

    /// <summary>
    /// Request layout: sql, blocks, arguments, parameters, first, max. The Cursor keeps the
    /// request so it can read the results.
    /// </summary>
    public Cursor OpenCursor(string sql, BlockList blocks, ArgumentList arguments, ParameterList parameters, int first, int max)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507893), false);
        request.Write(sql);
        Write(request, blocks);
        Write(request, arguments);
        Write(request, parameters);
        request.Write(first);
        request.Write(max);
        request.Send();
        return new Cursor(this, request);
    }

    public int ExecuteScalar(string sql, EntryList entries)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507879), false);
        request.Write(sql);
        // Unlike arguments and parameters, entries and blocks have no null check, so pass an empty
        // list instead of null.
        Write(request, entries);
        request.Send();
        int value = request.ReadInt32();
        return value;
    }

    public int ExecuteScalarWith(string sql, EntryList entries, ArgumentList arguments)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507882), false);
        request.Write(sql);
        Write(request, entries);
        Write(request, arguments);
        request.Send();
        int value = request.ReadInt32();
        return value;
    }

    public int ExecuteUpdate(string sql, ArgumentList arguments)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507929), false);
        request.Write(sql);
        Write(request, arguments);
        request.Send();
        int value = request.ReadInt32();
        return value;
    }
    
    public int ExecuteCount(string name)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507912), false);
        request.Write(name);
        request.Send();
        int value = request.ReadInt32();
        return value;
    }
    
    protected BinaryStream CreateCommand(string name, bool isDispose)
    {
        return bridge.CreateChannel(name, key, isDispose);
    }

    private void Write(BinaryStream request, BlockList blocks)
    {
        // Layout: a uint count, then each block's key.
        request.Write((uint)blocks.Count);
        foreach (PageKey block in blocks)
        {
            request.Write(block.key);
        }
    }

    private void Write(BinaryStream request, ArgumentList arguments)
    {
        if (arguments == null)
        {
            request.Write(0u);
            return;
        }
        // Example: [OpenParen, argument A Equal 5, CloseParen] writes count 3, then a kind byte;
        // then a kind byte followed by A, the filter byte, value count 1 and the value; then a
        // kind byte.
        request.Write((uint)arguments.Count);
        foreach (ArgumentItem item in arguments)
        {
            request.Write((byte)item.Kind);
            if (item.Kind != ArgumentKind.Argument)
            {
                continue;
            }
            request.Write(item.Name);
            request.Write((byte)item.Filter);
            Write(request, item.Values);
        }
    }

    private void Write(BinaryStream request, ParameterList parameters)
    {
        if (parameters == null)
        {
            request.Write(0u);
            return;
        }
        request.Write((uint)parameters.Count);
        foreach (ParamItem parameter in parameters)
        {
            request.Write(parameter.Name);
            // Direction goes as a single byte, so its enum values must fit in 0 to 255.
            request.Write((byte)parameter.Direction);
        }
    }

    private void Write(BinaryStream request, EntryList entries)
    {
        request.Write((uint)entries.Count);
        foreach (ClauseItem entry in entries)
        {
            request.Write(entry.Name);
            // Each entry's values use the same count-prefixed condition layout as argument values.
            Write(request, entry.Values);
        }
    }

    private void Write(BinaryStream request, ConditionList conditions)
    {
        request.Write((uint)conditions.Count);
        foreach (Condition value in conditions)
        {
            Write(request, value);
        }
    }

    private void Write(BinaryStream request, Condition condition)
    {
        // Each value is written with the BinaryStream overload for its kind.
        BinaryStream.ValueKind kind = condition.GetKind();
        switch (kind)
        {
            case BinaryStream.ValueKind.Int16:
                request.Write(condition.AsInt16());
                break;
            case BinaryStream.ValueKind.Int32:
                request.Write(condition.AsInt32());
                break;
            case BinaryStream.ValueKind.Int64:
                request.Write(condition.AsInt64());
                break;
            case BinaryStream.ValueKind.String:
                request.Write(condition.AsString());
                break;
            case BinaryStream.ValueKind.Boolean:
                request.Write(condition.AsBoolean());
                break;
            case BinaryStream.ValueKind.Double:
                request.Write(condition.AsDouble());
                break;
            case BinaryStream.ValueKind.Time:
                // Time values travel as a DateTime. The TimeSpan is added to the fixed base date
                // built here, so a span of 12:30 is sent as that day at 12:30.
                request.WriteTime(new DateTime(2000, 1, 1).Add(condition.AsTimeSpan()));
                break;
            case BinaryStream.ValueKind.Binary:
                request.Write(condition.AsBytes());
                break;
            case BinaryStream.ValueKind.DateTime:
                request.Write(condition.AsDateTime());
                break;
            default:
                // Kinds without a case here go to WriteNull.
                request.WriteNull();
                break;
        }
    }

    /// <summary>
    /// Reads one page description from a stream already positioned at it, in this fixed order:
    /// title, path and author strings, a category byte, a version string, a read-only flag and a
    /// description.
    /// </summary>
    public PageInfo ReadRecord(BinaryStream request)
    {
        string title = request.ReadString();
        string path = request.ReadString();
        string author = request.ReadString();
        Category format = (Category)request.ReadByte();
        string version = request.ReadString();
        bool isReadOnly = request.ReadBoolean();
        string description = request.ReadString();
        return new PageInfo(title, path, author, format, version, isReadOnly, description);
    }
}
