namespace ZaltaNix.Helpers;

/// <summary>
/// Canonical text for the Open Instructions prompt window.
/// </summary>
public static class OpenInstructionsPrompt
{
    /// <summary>Window / accessibility title above the saved Open Instructions text.</summary>
    public const string Title = "Instructions";

    /// <summary>Primary button label on the Open Instructions modal.</summary>
    public const string GotItButton = "Got it";
}
