/// <summary>
/// Wraps one string key, fixed at construction.
/// </summary>
public sealed class PageKey {
    public readonly string key;
    public PageKey(string key) {
        this.key = key;
    }
}
