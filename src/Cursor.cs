using System.Collections.Generic;

/// <summary>
/// The rows of an OpenCursor reply: a row count, then for each row a field count and name/value
/// pairs. MoveNext() moves to the next row, GetField(name) gives a field of the current row.
/// </summary>
public sealed class Cursor
{
    private readonly List<Dictionary<string, Condition>> rows = new List<Dictionary<string, Condition>>();
    private int position = -1;

    public Cursor(RecordGateway gateway, BinaryStream request)
    {
        uint count = request.ReadUInt32();
        for (uint i = 0; i < count; i++)
        {
            var row = new Dictionary<string, Condition>();
            uint fields = request.ReadUInt32();
            for (uint j = 0; j < fields; j++)
            {
                string name = request.ReadString();
                row[name] = request.ReadValue();
            }
            rows.Add(row);
        }
    }

    public IEnumerable<string> Names { get { return position < rows.Count ? rows[position].Keys : (IEnumerable<string>)new string[0]; } }

    public bool MoveNext()
    {
        if (position < rows.Count) position++;
        return position < rows.Count;
    }

    /// <summary>A field missing from the row reads as a null value.</summary>
    public Condition GetField(string name)
    {
        Condition value;
        return rows[position].TryGetValue(name, out value) ? value : new Condition(BinaryStream.ValueKind.Null, null);
    }
}
