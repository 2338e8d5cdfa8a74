using ZaltaNix.Contracts;

namespace ZaltaNix.Helpers;

/// <summary>
/// Gives the Email Lists surface a single source for its two gating axes: whether email
/// sending is available at all (the shared settings capability + send switch), and
/// whether the server is reachable right now (mutations need it). Authored as a pure
/// value.
/// </summary>
public readonly record struct EmailListsAccess(bool IsAvailable, bool IsOnline)
{
    /// <summary>True only when the surface may offer its mutation affordances.</summary>
    public bool CanMutate => IsAvailable && IsOnline;

    /// <summary>
    /// Resolves the access state from the shared email gating inputs plus the observed
    /// connectivity.
    /// </summary>
    public static EmailListsAccess Resolve(bool canSendEmails, bool sendEmailButtonEnabled, bool isOnline)
        => new(ShellNavigationAccess.CanSendEmail(sendEmailButtonEnabled, canSendEmails), isOnline);

    /// <summary>Convenience over the persisted settings and the observed connectivity.</summary>
    public static EmailListsAccess Resolve(ISettingsService settings, bool isOnline)
        => new(ShellNavigationAccess.CanSendEmail(settings), isOnline);
}
