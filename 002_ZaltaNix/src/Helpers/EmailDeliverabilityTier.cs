using System.Windows;

namespace ZaltaNix.Helpers;

/// <summary>
/// Colour band shown for a deliverability result; Neutral covers a status that is not known.
/// </summary>
public enum EmailDeliverabilityTier
{
    /// <summary>Green - safe to send.</summary>
    Ok,
    /// <summary>Amber - different body or confirm.</summary>
    Caution,
    /// <summary>Red - blocked.</summary>
    DoNotSend,
    /// <summary>Gray - status unknown.</summary>
    Neutral
}
