namespace ZaltaNix.Helpers;

/// <summary>
/// An <see cref="IProgress{T}"/> that runs its handler at once on the reporting thread, unlike
/// <see cref="Progress{T}"/>, which posts each report to the captured context.
/// </summary>
public sealed class SyncProgress<T>(Action<T> handler) : IProgress<T>
{
    public void Report(T value) => handler(value);
}
