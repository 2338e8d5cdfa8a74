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
    Unknown
}
