namespace ZaltaNix.Services;

/// <summary>
/// Lifecycle stage of a staged presentation update, stored as a byte.
/// </summary>
internal enum StagedUpdatePhase : byte
{
    /// <summary>
    /// Values are stored as a byte, so keep the existing numbers unchanged when adding phases.
    /// </summary>
    Pending = 0,
    Updating = 1,
    PendingPromote = 2,
}
