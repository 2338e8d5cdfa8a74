using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
/// The rule deciding whether presenting a presentation needs the internal-use
/// acknowledgement step, plus the prompt's texts. Kept out of WPF so the decision is
/// unit-testable.
/// </summary>
public static class InternalUseOnlyPrompt
{
    public const string Title = "FOR INTERNAL USE ONLY";
    public const string Message = "This file is for internal use only. It is not to be shown to or shared with customers.";
    public const string AcknowledgeButton = "I acknowledge, proceed";
    public const string CancelButton = "Cancel, close this file";

    /// <summary>
    /// A null presentation never prompts.
    /// </summary>
    public static bool ShouldPrompt(PresentationEntity? presentation)
        => presentation is not null && presentation.IsInternalUseOnly;
}
