using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

/// <summary>
/// Queries over RecordGateway.OpenCursor: a table name and a filter go out, rows come back as a
/// Cursor, a DataTable or lookup records.
/// </summary>
internal static class DataAccess
{
    /// <summary>The engine table of lookup records, one a year, with the fields ID and Year.</summary>
    public const string LookupTable = "Lookup";

    public static Cursor OpenCursor(RecordGateway gateway, string table, ArgumentList filter, BlockList blocks, ParameterList parameters, int first, int max)
    {
        Cursor cursor = gateway.OpenCursor(table, blocks ?? new BlockList(), filter, parameters, first, max);
        return cursor.MoveNext() ? cursor : null;
    }

    /// <summary>Rows as a table; with keepEmpty false, no rows give null.</summary>
    public static DataTable QueryTable(RecordStore store, string table, ArgumentList filter, BlockList blocks, ParameterList parameters, int first, int max, bool keepEmpty)
    {
        Cursor cursor = OpenCursor(store, table, filter, blocks, parameters, first, max);
        DataTable result = new DataTable(table);
        if (cursor == null) return keepEmpty ? result : null;
        do
        {
            foreach (string name in cursor.Names)
            {
                object value = cursor.GetField(name).Value;
                if (!result.Columns.Contains(name)) result.Columns.Add(name, value == null ? typeof(string) : value.GetType());
            }
            DataRow row = result.NewRow();
            foreach (string name in cursor.Names) row[name] = cursor.GetField(name).Value ?? DBNull.Value;
            result.Rows.Add(row);
        }
        while (cursor.MoveNext());
        return result;
    }

    public static LookupResult FindLookup(RecordStore store, int year)
    {
        List<LookupResult> found = Lookups(store, QueryHelper.BuildFilter(new[] { "Year=" + year }), 1);
        return found.Count == 0 ? null : found[0];
    }

    /// <summary>The lookup record of the date's year, or with byDate false every lookup record.</summary>
    public static List<LookupResult> FindLookups(RecordStore store, bool byDate, DateTime date)
    {
        return Lookups(store, byDate ? QueryHelper.BuildFilter(new[] { "Year=" + date.Year }) : null, -1);
    }

    private static List<LookupResult> Lookups(RecordStore store, ArgumentList filter, int max)
    {
        List<LookupResult> result = new List<LookupResult>();
        Cursor cursor = OpenCursor(store, LookupTable, filter, null, null, 0, max);
        if (cursor != null)
        {
            do result.Add(new LookupResult(cursor.GetField("ID").AsInt32(), cursor.GetField("Year").AsInt32()));
            while (cursor.MoveNext());
        }
        return result;
    }

    internal static class QueryHelper
    {
        private static readonly string[] Operators = { ">=", "<=", "<>", "=", "<", ">" };
        private static readonly FilterKind[] Kinds = { FilterKind.GreaterOrEqual, FilterKind.LessOrEqual, FilterKind.NotEqual, FilterKind.Equal, FilterKind.Less, FilterKind.Greater };

        public static ArgumentList BuildFilter(string[] conditions)
        {
            ArgumentList result = new ArgumentList();
            BuildFilter(ref result, conditions);
            return result;
        }

        /// <summary>
        /// Appends "name op value" conditions joined by commas (AND). A text without an operator
        /// becomes an argument with no filter.
        /// </summary>
        public static void BuildFilter(ref ArgumentList arguments, string[] conditions)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                if (i != 0) arguments.AddComma();
                string text = conditions[i];
                int at = -1, op = 0;
                for (int k = 0; k < Operators.Length; k++)
                {
                    int found = text.IndexOf(Operators[k], StringComparison.Ordinal);
                    if (found >= 0 && (at < 0 || found < at)) { at = found; op = k; }
                }
                if (at < 0)
                {
                    arguments.AddArgumentList(text.Trim(), FilterKind.None, new ConditionList());
                    continue;
                }
                arguments.AddArgument(text.Substring(0, at).Trim(), Kinds[op], Parse(text.Substring(at + Operators[op].Length).Trim()));
            }
        }

        /// <summary>A date as a quoted literal that BuildFilter reads back as a DateTime.</summary>
        public static string DateLiteral(DateTime date)
        {
            return "'" + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        private static Condition Parse(string text)
        {
            DateTime date;
            long number;
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
            {
                text = text.Substring(1, text.Length - 2).Replace("''", "'");
                if (DateTime.TryParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    return new Condition(BinaryStream.ValueKind.DateTime, date);
                return Condition.FromString(text);
            }
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return new Condition(BinaryStream.ValueKind.Int64, number);
            return Condition.FromString(text);
        }
    }
}

/// <summary>One lookup record: its Id is used in the queries of its period.</summary>
public sealed class LookupResult
{
    public readonly int Id;
    public readonly int Year;
    public LookupResult(int id, int year) { Id = id; Year = year; }
}
