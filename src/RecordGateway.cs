using System;

/// <summary>
/// Sends commands to the native engine over channels from NativeBridge. Each method creates a
/// request, writes its fields, calls awo and then reads the reply. Fields on both sides must stay
/// in the order written here.
/// </summary>
public class RecordGateway {
    private readonly NativeBridge                  bridge;
    private readonly byte[]                        key;
    public bool                                    IsActive;

    /// <summary>
    /// The key is passed with every channel that CreateCommand creates.
    /// </summary>
    public RecordGateway (NativeBridge bridge, byte[] key) {
        this.bridge = bridge;
        this.key = key;
    }

    public int GetCount ()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507073), false);
        request.awo();
        return request.avx();
    }

    public void SetCount(int value)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507108), false);
        request.abd(value);
        request.awo();
    }

    public void Restart()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507187), false);
        request.awo();
    }

    public void Pause()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507169), false);
        request.awo();
    }
    
    public RecordList ReadRecords()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507228), false);
        request.awo();
        uint num = request.awf();
        RecordList list = new RecordList();
        // The count arrives as a uint. A value above int.MaxValue turns negative here, and setting
        // List.Capacity then throws ArgumentOutOfRangeException.
        list.Capacity = (int)num;
        // The comparison is done as long, so the loop bound cannot overflow int.
        for (int i = 0; i < (long)(ulong)num; i++)
        {
            // Each record is a name followed by three category values, in that order.
            string name = request.awb();
            Category primary = (Category)request.avv();
            Category secondary = (Category)request.avv();
            Category tertiary = (Category)request.avv();
            ColumnInfo item = new ColumnInfo(name, primary, secondary, tertiary);
            list.Add(item);
        }
        return list;
    }
    
    public RowList ReadEntries(string name)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507209), false);
        request.abd(name);
        request.awo();
        uint num = request.awf();
        RowList result = new RowList();
        // The same uint-to-int capacity cast as in ReadRecords applies here.
        result.Capacity = (int)num;
        for (int i = 0; i < (long)(ulong)num; i++)
        {
            // Each entry is a name, a kind and a size, in that order.
            string entryName = request.awb();
            ParamKind kind = (ParamKind)request.avv();
            int size = (int)request.avz();
            Descriptor value = new Descriptor(entryName, kind, size);
            result.Add(value);
        }
        return result;
    }

    public void Commit()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507235), false);
        request.awo();
    }

    public void Rollback()
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507292), false);
        request.awo();
    }

    public void Flush()
    {
        // This is the only command created with the third argument set to true.
        BinaryStream request = CreateCommand(StringTable.wd(1285507316), true);
        request.awo();
    }

    public bool ExecuteCheck(string sql, ArgumentList arguments)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507306), false);
        request.abd(sql);
        Write(request, arguments);
        request.awo();
        bool value = request.abd();
        return value;
    }

    public int ExecuteWrite(string sql, ArgumentList arguments)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507847), false);
        request.abd(sql);
        Write(request, arguments);
        request.awo();
        int value = (int)request.avz();
        return value;
    }

    /// <summary>
    /// Request layout: sql, blocks, arguments, parameters, first, second. The Cursor keeps the
    /// request so it can read the results.
    /// </summary>
    public Cursor OpenCursor(string sql, BlockList blocks, ArgumentList arguments, ParameterList parameters, int first, int second)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507893), false);
        request.abd(sql);
        Write(request, blocks);
        Write(request, arguments);
        Write(request, parameters);
        request.abd(first);
        request.abd(second);
        request.awo();
        return new Cursor(this, request);
    }

    public int ExecuteScalar(string sql, EntryList entries)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507879), false);
        request.abd(sql);
        Write(request, entries);
        request.awo();
        int value = request.avx();
        return value;
    }

    public int ExecuteScalarWith(string sql, EntryList entries, ArgumentList arguments)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507882), false);
        request.abd(sql);
        Write(request, entries);
        Write(request, arguments);
        request.awo();
        int value = request.avx();
        return value;
    }

    public int ExecuteUpdate(string sql, ArgumentList arguments)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507929), false);
        request.abd(sql);
        Write(request, arguments);
        request.awo();
        int value = request.avx();
        return value;
    }
    
    public int ExecuteCount(string name)
    {
        BinaryStream request = CreateCommand(StringTable.wd(1285507912), false);
        request.abd(name);
        request.awo();
        int value = request.avx();
        return value;
    }
    
    protected BinaryStream CreateCommand(string head, bool space)
    {
        return bridge.CreateChannel(head, key, space);
    }

    /// <summary>
    /// blocks must not be null, because there is no fallback to an empty count here.
    /// </summary>
    private void Write(BinaryStream request, BlockList blocks)
    {
        request.abe((uint)blocks.Count);
        foreach (PageKey e in blocks)
        {
            request.abd(e.key);
        }
    }

    private void Write(BinaryStream request, ArgumentList arguments)
    {
        // A null list is written as count 0, the same as an empty list.
        if (arguments == null)
        {
            request.abe(0u);
            return;
        }
        request.abe((uint)arguments.Count);
        foreach (ArgumentItem value in arguments)
        {
            // Every item writes its kind. Only Argument items go on to write a name, a filter kind
            // and their values.
            request.abd((byte)value.adx);
            if (value.adx != ArgumentKind.Argument)
            {
                continue;
            }
            request.abd(value.ady);
            request.abd((byte)value.adz);
            Write(request, value.aea);
        }
    }

    private void Write(BinaryStream request, ParameterList parameters)
    {
        if (parameters == null)
        {
            request.abe(0u);
            return;
        }
        request.abe((uint)parameters.Count);
        foreach (ParamItem v in parameters)
        {
            request.abd(v.adv);
            request.abd((byte)v.adw);
        }
    }

    /// <summary>
    /// entries must not be null.
    /// </summary>
    private void Write(BinaryStream request, EntryList entries)
    {
        request.abe((uint)entries.Count);
        foreach (ClauseItem e in entries)
        {
            request.abd(e.jm);
            Write(request, e.jn);
        }
    }

    private void Write(BinaryStream request, ConditionList conditions)
    {
        request.abe((uint)conditions.Count);
        foreach (Condition value in conditions)
        {
            Write(request, value);
        }
    }

    private void Write(BinaryStream request, Condition condition)
    {
        BinaryStream.ValueKind a = condition.ayx();
        // Each value is written according to its kind, so the reader must branch on the same kind.
        switch (a)
        {
            case BinaryStream.ValueKind.Int16:
                request.abd(condition.ayy());
                break;
            case BinaryStream.ValueKind.Int32:
                request.abd(condition.ayz());
                break;
            case BinaryStream.ValueKind.Int64:
                request.abd(condition.aza());
                break;
            case BinaryStream.ValueKind.String:
                request.abd(condition.azb());
                break;
            case BinaryStream.ValueKind.Boolean:
                request.abd(condition.azc());
                break;
            case BinaryStream.ValueKind.Double:
                request.abd(condition.azd());
                break;
            case BinaryStream.ValueKind.Time:
                // A time span is sent as a date on 2000-01-01, so 1h30m becomes 2000-01-01 01:30.
                request.abe(new DateTime(2000, 1, 1).Add(condition.aze()));
                break;
            case BinaryStream.ValueKind.Binary:
                request.abf(condition.aks());
                break;
            case BinaryStream.ValueKind.DateTime:
                request.abd(condition.azf());
                break;
            default:
                // Kinds without a case here go to awe.
                request.awe();
                break;
        }
    }

    public PageInfo ReadRecord(BinaryStream request)
    {
        string account = request.awb();
        string @string = request.awb();
        string name = request.awb();
        Category type = (Category)request.avv();
        string text = request.awb();
        bool active = request.abd();
        string text2 = request.awb();
        return new PageInfo(account, @string, name, type, text, active, text2);
    }
}
