using System;

namespace ZaltaNix.Helpers;

/// <summary>
/// Carries a customer-search hand-off query from CustomerInfoPage to Add Customer.
/// A static slot survives navigation to a cached page instance, where a constructor arg
/// would not. Consume-on-read via <see cref="TakePendingQuery"/>: the value is cleared in
/// the one place it is consumed, or it would re-apply on the next navigation.
/// </summary>
public static class SearchNavigation
{
    /// <summary>
    /// Process-wide single slot; a newer SetPendingQuery overwrites an unconsumed one.
    /// </summary>
    private static string? _pendingQuery;

    /// <summary>Stash the typed text for Add Customer. Call IMMEDIATELY BEFORE the
    /// navigation — never after (Navigate may throw; a stale pending query would
    /// hijack the NEXT unrelated Add Customer open).</summary>
    public static void SetPendingQuery(string? query)
        => _pendingQuery = string.IsNullOrWhiteSpace(query) ? null : query.Trim();

    /// <summary>Return and CLEAR the pending query — null when none is pending.</summary>
    public static string? TakePendingQuery()
    {
        var value = _pendingQuery;
        // Cleared on read, so a second Take returns null.
        _pendingQuery = null;
        return value;
    }

    /// <summary>Drop a pending query that was never consumed, e.g. when a navigation
    /// was declined, so it cannot feed the NEXT Add Customer open.</summary>
    public static void Clear() => _pendingQuery = null;
}
