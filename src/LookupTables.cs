/// <summary>
/// Two static dictionaries mapping strings to integers, shared by all code.
/// </summary>
internal sealed class LookupTables
{
    internal static System.Collections.Generic.Dictionary<string, int> CodeIndex;
    internal static System.Collections.Generic.Dictionary<string, int> NameIndex;
}
