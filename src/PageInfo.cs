using System.Net.Mail;

/// <summary>
/// Read-only record. Parameter names do not match the fields, so values are assigned by position.
/// </summary>
public sealed class PageInfo {
    public readonly string title;
    public readonly string path;
    public readonly string author;
    public readonly Category format;
    public readonly string version;
    public readonly bool isReadOnly;
    public readonly string description;
    public PageInfo(string zinfo,string this_from,string this_subject,Category this_to,string this_sentDate,bool this_hasAttachments,string this_body) {
        this.title =zinfo;
        this.path = this_from;
        this.author = this_subject;
        this.format = this_to;
        this.version = this_sentDate;
        this.isReadOnly = this_hasAttachments;
        this.description = this_body;
    }
}
