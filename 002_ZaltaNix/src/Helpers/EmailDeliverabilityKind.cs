namespace ZaltaNix.Helpers;

public enum EmailDeliverabilityKind
{
    /// <summary>Status not loaded yet.</summary>
    Tbd,
    /// <summary>
    /// Overridden is only for sends the rep forced after a confirmation prompt.
    /// </summary>
    Valid,
    /// <summary>Rep forced send after confirmation.</summary>
    Overridden,
    Invalid,
    Disposable,
    Catchall,
    Unknown,
    /// <summary>The mail provider took the message but has not confirmed delivery.</summary>
    Accepted,
    /// <summary>The mail provider refused the address when a message was sent.</summary>
    RejectedAtSend
}
