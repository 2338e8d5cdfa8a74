using System.Collections.Concurrent;

namespace ZaltaNix.Helpers;

/// <summary>
/// Thread-safe set of device event ids that are currently being processed.
/// </summary>
public sealed class DeviceEventInFlightSet
{
    private readonly ConcurrentDictionary<string, byte> _ids = new(StringComparer.Ordinal);

    /// <summary>Marks the event as in flight; false when empty or already in flight.</summary>
    public bool TryBegin(string? eventId)
    {
        return !string.IsNullOrEmpty(eventId) && _ids.TryAdd(eventId, 0);
    }

    /// <summary>Clears the in-flight mark for the event.</summary>
    public void End(string? eventId)
    {
        if (!string.IsNullOrEmpty(eventId))
        {
            _ids.TryRemove(eventId, out _);
        }
    }

    public bool IsInFlight(string? eventId)
    {
        return !string.IsNullOrEmpty(eventId) && _ids.ContainsKey(eventId);
    }

    public int Count => _ids.Count;
}
