using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

internal static class AppServices
{
    internal static class Helpers
    {
        /// <summary>The status of a status row, from its Status field.</summary>
        public static StatusCode GetStatus(Cursor status)
        {
            return (StatusCode)status.GetField("Status").AsInt32();
        }

        /// <summary>The Monday to Sunday week that holds the day.</summary>
        public static void GetWeek(DateTime day, out DateTime start, out DateTime end)
        {
            start = day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7));
            end = start.AddDays(6);
        }

        /// <summary>Moves to the first row whose column holds the value; false when none does.</summary>
        public static bool MoveTo(BindingSource source, string column, string value)
        {
            for (int i = 0; i < source.Count; i++)
            {
                if (((DataRowView)source[i]).Row[column].ToString() == value)
                {
                    source.Position = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>The folder with a closing separator, so a file name can follow it.</summary>
        public static string WithSeparator(string folder)
        {
            return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
        }
    }
}

internal static class AmountCalculator
{
    /// <summary>
    /// An amount given in its unit's decimal places times a quantity in the quantity's places,
    /// as a decimal in the target's places; round keeps two decimals.
    /// </summary>
    public static decimal Multiply(long amount, DecimalPlaces amountCode, long quantity, DecimalPlaces quantityCode, bool round)
    {
        decimal value = amount / Scale(amountCode) * (quantity / Scale(quantityCode));
        return round ? Math.Round(value, 2) : value;
    }

    private static decimal Scale(DecimalPlaces code)
    {
        decimal scale = 1m;
        for (int i = 0; i < (int)code; i++) scale *= 10m;
        return scale;
    }
}

/// <summary>The source table of a session: entries with their group, code, name and level.</summary>
internal sealed class ImportSource
{
    private readonly RecordStore store;
    private readonly string table;
    private readonly bool keepEmpty;
    private DataTable rows;
    private string error;

    public ImportSource(RecordStore store, string table, bool keepEmpty)
    {
        this.store = store;
        this.table = table;
        this.keepEmpty = keepEmpty;
    }

    public bool Load()
    {
        rows = DataAccess.QueryTable(store, table, null, null, null, 0, -1, keepEmpty);
        if (rows == null) error = "No rows in " + table;
        return rows != null;
    }

    public DataTable GetRows() { return rows; }

    public string GetError() { return error; }
}
