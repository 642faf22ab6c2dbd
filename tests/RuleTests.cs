/*
 * Unit tests for several rules. They check the SQL text that ArgumentList renders for each
 * FilterKind, and values written to ConfigStore and read back from its saved text. They also cover
 * PreferenceSet save and load through a data folder, IniFile reads and writes on a temporary file,
 * a week range and an amount calculation.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// Wraps the values in one argument for field "F" with the given kind and returns the rendered
    /// SQL.
    /// </summary>
    private static string Sql(FilterKind kind, params Condition[] values)
    {
        var list = new ArgumentList();
        list.AddArgumentList("F", kind, new ConditionList().With(values));
        return list.ToSql();
    }

    [Fact]
    public void ToSqlRendersEachFilterKind()
    {
        string head = StringTable.wd(1285508581) + "F" + StringTable.wd(1285508589);
        string not = StringTable.wd(1285508130);
        Assert.Equal(head + StringTable.wd(1285508117) + "5", Sql(FilterKind.Equal, new Condition(BinaryStream.ValueKind.Int32, 5)));
        // The expected text doubles the single quote, so O'B becomes O''B, and puts % on both
        // sides of the value.
        Assert.Equal(head + not + StringTable.wd(1285508183) + "%O''B%'", Sql(FilterKind.NotContains, Condition.FromString("O'B")));
        // StartsWith puts % after the value, while EndsWith on the next line puts it before.
        Assert.Equal(head + StringTable.wd(1285508183) + "ab%'", Sql(FilterKind.StartsWith, Condition.FromString("ab")));
        Assert.Equal(head + StringTable.wd(1285508183) + "%ab'", Sql(FilterKind.EndsWith, Condition.FromString("ab")));
        // In lists the values separated by commas: numbers stay bare and strings are quoted.
        Assert.Equal(head + StringTable.wd(1285508185) + "1,'x')", Sql(FilterKind.In, new Condition(BinaryStream.ValueKind.Int32, 1), Condition.FromString("x")));
        Assert.Equal(head + not + StringTable.wd(1285508174) + "1" + StringTable.wd(1285508556) + "2",
            Sql(FilterKind.NotBetween, new Condition(BinaryStream.ValueKind.Int32, 1), new Condition(BinaryStream.ValueKind.Int32, 2)));
        var tokens = new ArgumentList();
        tokens.AddOpenParen(); tokens.AddComma(); tokens.AddOperator(); tokens.AddCloseParen();
        Assert.Equal("(" + StringTable.wd(1285508556) + StringTable.wd(1285508592) + ")", tokens.ToSql());
        // With no condition values, rendering throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => Sql(FilterKind.Equal));
    }

    [Fact]
    public void ConfigStoreKeepsValuesThroughText()
    {
        // A store made from an empty source is filled and saved, then a second store is built from
        // GetSource, so values must survive the text form; a missing key returns its default of 7.
        var store = new ConfigStore(string.Empty, false);
        store.Write("S", "b", true, false);
        store.Write("S", "i", 42, false);
        store.Write("S", "s", "text", false);
        store.Save();
        var again = new ConfigStore(store.GetSource(), false);
        Assert.True(again.Read("S", "b", false));
        Assert.Equal(42, again.Read("S", "i", 0));
        Assert.Equal("text", again.Read("S", "s", "x"));
        Assert.Equal(7, again.Read("S", "missing", 7));
    }

    [Fact]
    public void OptionsSurviveSaveAndLoad()
    {
        var host = new AppHost(JobTests.NewFolder());
        var saved = new PreferenceSet(host, string.Empty) { AutoStart = false, Mode = ChoiceIndex.Body, Density = ChoiceIndex.Location };
        saved.SaveSettings();
        // Using saved.DataFolder makes the new set read what the first one wrote.
        var loaded = new PreferenceSet(host, saved.DataFolder);
        loaded.LoadSettings();
        Assert.Equal(new[] { ChoiceIndex.Body, ChoiceIndex.Location }, new[] { loaded.Mode, loaded.Density });
        // After saving with AutoStart true, the reloaded Mode is asserted to be ChoiceIndex.Third
        // rather than the earlier Body.
        saved.AutoStart = true;
        saved.SaveSettings();
        var reset = new PreferenceSet(host, saved.DataFolder);
        reset.LoadSettings();
        Assert.Equal(ChoiceIndex.Third, reset.Mode);
    }

    [Fact]
    public void IniFileReadsAndWritesThroughKernel32()
    {
        string path = Path.GetTempFileName();
        var ini = new IniFile(path);
        ini.WriteString("A", "k", "v");
        ini.WriteInt("A", "n", 12);
        ini.WriteBool("B", "f", true);
        Assert.Equal("v", ini.ReadString("A", "k", ""));
        Assert.Equal(12, ini.ReadInt("A", "n", 0));
        Assert.True(ini.ReadBool("B", "f", false));
        Assert.Equal(3, ini.ReadInt("A", "none", 3));
        ini.WriteString("A", "k", "w");
        Assert.Equal("w", ini.ReadString("A", "k", ""));
    }

    [Fact]
    public void PeriodAndKeyRules()
    {
        DateTime start, end;
        // 19 December 2026 is a Saturday, and the expected week runs from Monday the 14th to
        // Sunday the 20th.
        AppServices.Helpers.GetWeek(new DateTime(2026, 12, 19), out start, out end);
        Assert.Equal(new[] { new DateTime(2026, 12, 14), new DateTime(2026, 12, 20) }, new[] { start, end });
        Assert.Equal(12.5m, AmountCalculator.Multiply(125, DecimalPlaces.Tenths, 1, DecimalPlaces.Base, true));
    }
}

internal static class ConditionListExtensions
{
    /// <summary>
    /// Adds the values in place and returns the same list, so it can be used inside one expression.
    /// </summary>
    public static ConditionList With(this ConditionList list, Condition[] values) { list.AddRange(values); return list; }
}
