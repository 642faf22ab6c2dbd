using System.Collections.Generic;

/// <summary>
/// The rows of an OpenCursor reply: a row count, then for each row a field count and name/value
/// pairs. wn() moves to the next row, wn(name) gives a field of the current row.
/// </summary>
public sealed class Cursor
{
    private readonly List<Dictionary<string, Condition>> rows = new List<Dictionary<string, Condition>>();
    private int position = -1;

    public Cursor(RecordGateway gateway, BinaryStream request)
    {
        uint count = request.awf();
        for (uint i = 0; i < count; i++)
        {
            var row = new Dictionary<string, Condition>();
            uint fields = request.awf();
            for (uint j = 0; j < fields; j++)
            {
                string name = request.awb();
                row[name] = request.ReadValue();
            }
            rows.Add(row);
        }
    }

    public IEnumerable<string> Names { get { return position < rows.Count ? rows[position].Keys : (IEnumerable<string>)new string[0]; } }

    public bool wn()
    {
        if (position < rows.Count) position++;
        return position < rows.Count;
    }

    /// <summary>A field missing from the row reads as a null value.</summary>
    public Condition wn(string name)
    {
        Condition value;
        return rows[position].TryGetValue(name, out value) ? value : new Condition(BinaryStream.ValueKind.Null, null);
    }
}
