namespace ZaltaNix.Helpers;

/// <summary>
/// How often a presentation's Open Instructions prompt pops when the rep opens
/// the presentation.
/// </summary>
public enum OpenInstructionsFrequency
{
    /// <summary>Pops every time the rep opens the presentation.</summary>
    EveryTime,
    /// <summary>Pops once per calendar day on the rep's device.</summary>
    OncePerDay,
    /// <summary>Pops the first time only; skipped on every later open.</summary>
    FirstOpenOnly,
}
