/*
 * Holds one page's descriptive fields as readonly values, which the constructor sets once in
 * parameter order. PageClient gets these records from ReadRecord in GetPageEntries and
 * GetPageInfo.
 */
using System.Net.Mail;

/// <summary>
/// Read-only record.
/// </summary>
public sealed class PageInfo {
    public readonly string title;
    public readonly string path;
    public readonly string author;
    public readonly Category format;
    public readonly string version;
    public readonly bool isReadOnly;
    public readonly string description;
    public PageInfo(string title,string path,string author,Category format,string version,bool isReadOnly,string description) {
        this.title =title;
        this.path = path;
        this.author = author;
        this.format = format;
        this.version = version;
        this.isReadOnly = isReadOnly;
        this.description = description;
    }
}
