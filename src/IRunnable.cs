/// <summary>
/// Contract for an object that carries out one parameterless action through Execute.
/// </summary>
internal interface IRunnable
{
    void Execute();
}
