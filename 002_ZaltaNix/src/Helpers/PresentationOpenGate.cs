using ZaltaNix.Helpers;
using ZaltaNix.Models;

namespace ZaltaNix.Helpers;

/// <summary>
/// Whether the Open Instructions window may pop when a presentation is opened.
/// </summary>
public enum PresentationOpenGate
{
    /// <summary>Skip — opens silently.</summary>
    InternalUseOnly,
    /// <summary>Modal available — caller decides whether to actually show based on frequency.</summary>
    OpenInstructions,
}
