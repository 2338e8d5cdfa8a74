namespace ZaltaNix.Helpers;

/// <summary>
/// Progress that runs its handler at once on the reporting thread, unlike Progress&lt;T&gt;,
/// which posts each report to the context captured at construction.
/// </summary>
public sealed class SyncProgress<T>(Action<T> handler) : IProgress<T>
{
    public void Report(T value) => handler(value);
}
