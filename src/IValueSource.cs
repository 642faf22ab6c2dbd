/// <summary>
/// Contract for a source that reports readiness, yields an untyped value and can be reset.
/// </summary>
internal interface IValueSource
{
    bool IsReady();
    object GetValue();
    void Reset();
}
