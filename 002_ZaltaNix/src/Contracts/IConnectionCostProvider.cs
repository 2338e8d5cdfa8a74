namespace ZaltaNix.Contracts;

/// <summary>
/// OS metered-connection cost source.
/// Returns null when the OS has no notion of cost.
/// </summary>
public interface IConnectionCostProvider
{
    /// <summary>
    /// Null when no cost data exists; callers should not treat that as metered.
    /// </summary>
    ConnectionCostSnapshot? TryGetCurrent();
}
