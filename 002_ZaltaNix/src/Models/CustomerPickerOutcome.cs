namespace ZaltaNix.Models;

/// <summary>Tri-state result from the webview's customer-picker modal. <see cref="Skip"/> is distinct from <see cref="Cancel"/>: the flow proceeds with an empty recipient list.</summary>
public enum CustomerPickerOutcome
{
    /// <summary>
    /// Cancel stops the flow; Skip continues it with no recipients.
    /// </summary>
    Cancel,
    Skip,
    Selected,
}
