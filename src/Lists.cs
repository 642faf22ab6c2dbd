using System.Collections.Generic;

public sealed class ConditionList : List<Condition> { }
public sealed class BlockList : List<PageKey> { }
public sealed class RecordList : List<ColumnInfo> { }
public sealed class RowList : List<Descriptor> { }
public sealed class PageList : List<PageItem> { }
public sealed class PageInfoList : List<PageInfo> { }

/// <summary>One filter token: a kind, and for Argument a name, a filter kind and its values.</summary>
public sealed class ArgumentItem
{
    public readonly ArgumentKind Kind;
    public readonly string Name;
    public readonly FilterKind Filter;
    public readonly ConditionList Values;
    public ArgumentItem(ArgumentKind kind) { Kind = kind; }
    public ArgumentItem(string name, FilterKind filter, Condition value) : this(name, filter, new ConditionList { value }) { }
    public ArgumentItem(string name, FilterKind filter, ConditionList values)
    {
        Kind = ArgumentKind.Argument;
        Name = name;
        Filter = filter;
        Values = values;
    }
}

public sealed class ParamItem
{
    public readonly string Name;
    public readonly SortDirection Direction;
    public ParamItem(string name, SortDirection direction) { Name = name; Direction = direction; }
}

public sealed class ClauseItem
{
    public readonly string Name;
    public readonly ConditionList Values;
    public ClauseItem(string name, Condition condition) { Name = name; Values = new ConditionList { condition }; }
}

public sealed class Descriptor
{
    public readonly string Name;
    public readonly ParamKind Kind;
    public readonly int Size;
    public Descriptor(string name, ParamKind kind, int size) { Name = name; Kind = kind; Size = size; }
}

public sealed class PageItem
{
    public readonly string Symbol;
    public readonly string Value;
    public PageItem(string symbol, string value) { Symbol = symbol; Value = value; }
}

public sealed class NativeLoadException : System.Exception
{
    public readonly ErrorCode Code;
    public NativeLoadException(ErrorCode code, string path) : base(code + ": " + path) { Code = code; }
}

/// <summary>Command channels on the sessions that NativeBridge hands out.</summary>
public sealed class RecordStore : RecordGateway { public RecordStore(NativeBridge bridge, byte[] key) : base(bridge, key) { } }
public sealed class ResponseBlock : RecordGateway { public ResponseBlock(NativeBridge bridge, byte[] key) : base(bridge, key) { } }
