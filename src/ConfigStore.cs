/*
 * Keeps INI-style settings in memory, reads and writes settings files, and names the Options keys
 * and the helper argument texts. ConfigStore parses the text once in its constructor into
 * case-insensitive sections, answers typed reads with defaults, and rebuilds the text, and writes
 * the file, only on Save. AppSettings opens a new ConfigStore on settings.ini for every read and
 * every write, so each call sees the file as it is at that moment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// INI sections held in memory. The source is the INI text itself, or with isFile a file path
/// that is read at once and written by Save.
/// </summary>
internal sealed class ConfigStore
{
    private readonly string source;
    private readonly bool isFile;
    private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
    private string text;

    public ConfigStore(string source, bool isFile)
    {
        this.source = source;
        this.isFile = isFile;
        // A missing file starts empty instead of failing, and null text counts as empty.
        text = isFile ? (File.Exists(source) ? File.ReadAllText(source) : string.Empty) : (source ?? string.Empty);
        Dictionary<string, string> current = null;
        foreach (string raw in text.Split('\n'))
        {
            // Trim also drops the carriage return left by splitting on \n, so CRLF files parse
            // too.
            string line = raw.Trim();
            // Lines before the first header are dropped, a repeated header merges into one
            // section, a later key overwrites an earlier one, and a line whose '=' is its first
            // character is skipped. Example: " Port = 25 " under [Mail] stores Port as 25.
            if (line.StartsWith("[") && line.EndsWith("]"))
                current = Section(line.Substring(1, line.Length - 2));
            else if (current != null && line.IndexOf('=') > 0)
                current[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
        }
    }

    private Dictionary<string, string> Section(string name)
    {
        Dictionary<string, string> section;
        if (!sections.TryGetValue(name, out section)) sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        return section;
    }

    public string Read(string section, string key, string defaultValue)
    {
        string value;
        return sections.ContainsKey(section) && sections[section].TryGetValue(key, out value) ? value : defaultValue;
    }

    public int Read(string section, string key, int defaultValue)
    {
        int value;
        // A missing key and text that is not an integer both give the default, so "25x" reads as
        // the default.
        return int.TryParse(Read(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public bool Read(string section, string key, bool defaultValue)
    {
        bool value;
        // Accepts True or False in any letter case, which is what the bool Write stores.
        return bool.TryParse(Read(section, key, null), out value) ? value : defaultValue;
    }

    /// <summary>
    /// Null is stored as an empty string, which reads back as empty text, not as the default.
    /// </summary>
    public void Write(string section, string key, string value, bool unused) { Section(section)[key] = value ?? string.Empty; }
    public void Write(string section, string key, int value, bool unused) { Write(section, key, value.ToString(CultureInfo.InvariantCulture), unused); }
    public void Write(string section, string key, bool value, bool unused) { Write(section, key, value.ToString(), unused); }

    /// <summary>Builds the text from the sections, and writes it to the file when there is one.</summary>
    public void Save()
    {
        StringBuilder sb = new StringBuilder();
        // Only sections and entries are written, so any other lines of the text that was read are
        // not kept.
        foreach (var section in sections)
        {
            sb.Append('[').Append(section.Key).Append("]\n");
            foreach (var entry in section.Value) sb.Append(entry.Key).Append('=').Append(entry.Value).Append('\n');
        }
        text = sb.ToString();
        if (isFile) File.WriteAllText(source, text);
    }

    /// <summary>The file path, or for an in-memory store its text as of the last Save.</summary>
    public string GetSource() { return isFile ? source : text; }
    /// <summary>
    /// Empties only the memory; the file stays as last saved.
    /// </summary>
    public void Clear() { sections.Clear(); }
}

/// <summary>Reads and writes the text of a settings file.</summary>
internal static class ConfigFile
{
    public static bool TryRead(string path, out string text)
    {
        // Only I/O and access errors become false; other exceptions still propagate.
        try { text = File.ReadAllText(path); return true; }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { text = string.Empty; return false; }
    }

    public static bool TryWrite(string path, string text)
    {
        try { File.WriteAllText(path, text); return true; }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { return false; }
    }
}

/// <summary>Section and entry names of the Options settings.</summary>
internal static class Constants
{
    public const string Group_Options = "Options";
    public const string Entry_AutoStart = "AutoStart";
    public const string Entry_Mode = "Mode";
    public const string Entry_Priority = "Priority";
    public const string Entry_Retention = "Retention";
    public const string Entry_Format = "Format";
    public const string Entry_Layout = "Layout";
    public const string Entry_Limit = "Limit";
    public const string Entry_Order = "Order";
    public const string Entry_Sorting = "Sorting";
    public const string Entry_Density = "Density";
}

/// <summary>The argument texts SetupRunner hands the helper; the tokens are its placeholders.</summary>
internal static class ResourceStrings
{
    /// <summary>
    /// The scheduled text has both tokens and the immediate text only the second.
    /// </summary>
    public static string GetScheduledText() { return "scheduled " + StringTable.wd(1285538316) + " " + StringTable.wd(1285538336); }
    public static string GetImmediateText() { return "immediate " + StringTable.wd(1285538336); }
}

/// <summary>The operating mode and time of day, kept in settings.ini in the work folder.</summary>
internal sealed class AppSettings
{
    private const string Section = "Mode";
    private readonly AppHost host;
    private readonly string path;

    public AppSettings(AppHost host)
    {
        this.host = host;
        path = host.GetWorkFolder() + "settings.ini";
    }

    private ConfigStore Open() { return new ConfigStore(path, true); }

    /// <summary>
    /// Any nonzero Target counts as scheduled; a missing or unparsable one reads as 0 and so as
    /// immediate.
    /// </summary>
    public ModeKind GetMode() { return GetTarget() == 0 ? ModeKind.Immediate : ModeKind.Scheduled; }
    public int GetTarget() { return Open().Read(Section, "Target", 0); }
    /// <summary>
    /// Uses the format SetTime writes, with a default of noon; text that does not parse throws.
    /// </summary>
    public DateTime GetTime() { return DateTime.Parse(Open().Read(Section, "Time", "2000-01-01 12:00:00"), CultureInfo.InvariantCulture); }
    public AppHost GetHost() { return host; }
    public void SetTarget(ModeTarget target) { Save("Target", ((int)target).ToString(CultureInfo.InvariantCulture)); }
    public void SetTime(DateTime time) { Save("Time", time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)); }

    /// <summary>
    /// Rereads the whole file, changes one key and writes every section back, so the other keys
    /// already in the file survive.
    /// </summary>
    private void Save(string key, string value)
    {
        ConfigStore store = Open();
        store.Write(Section, key, value, false);
        store.Save();
        store.Clear();
    }
}
