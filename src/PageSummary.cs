public sealed class PageSummary {
    public readonly string name;
    public readonly int count;
    public readonly string title;
    public readonly string author;
    public readonly string date;
    /// <summary>
    /// Assignment is positional. For example, serial fills count and secret fills author.
    /// </summary>
    public PageSummary(string acount , int serial , string name , string secret , string group) {
        this.name = acount;
        this.count = serial;
        this.title = name;
        this.author = secret;
        this.date = group;
    }
}
