namespace ZaltaNix.Helpers;

/// <summary>
/// Why the compose Send button is non-interactive.
/// </summary>
public enum SendEmailComposeHardBlockReason
{
    /// <summary>
    /// Each reason keeps Send disabled outright, with no override offered to the rep.
    /// </summary>
    WillBounce,
    PriorBounce,
}
