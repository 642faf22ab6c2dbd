/// <summary>
/// Immutable result of PageClient.GetPageSummary, holding the five values in the order they were
/// read from the reply.
/// </summary>
public sealed class PageSummary {
    public readonly string name;
    public readonly int count;
    public readonly string title;
    public readonly string author;
    public readonly string date;
    public PageSummary(string name , int count , string title , string author , string date) {
        this.name = name;
        this.count = count;
        this.title = title;
        this.author = author;
        this.date = date;
    }
}
