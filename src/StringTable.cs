using System.Globalization;

/// <summary>
/// The program's hidden strings. Each text is given as its number, an opaque token; nothing is
/// decoded here.
/// </summary>
internal static class StringTable
{
    public static string wd(int number)
    {
        return number.ToString(CultureInfo.InvariantCulture);
    }
}
