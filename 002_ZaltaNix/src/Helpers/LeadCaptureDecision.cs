namespace ZaltaNix.Helpers;

/// <summary>
/// Which write path the lead capture form uses on save: a scanned provider badge goes
/// through the new-or-retrieve-lead call, everything else stays on the contact-scanner
/// write.
/// </summary>
public enum LeadCapturePath
{
    /// <summary>Contact-scan write or plain manual lead.</summary>
    ContactScanner,

    /// <summary>Provider badge scan via new-or-retrieve-lead.</summary>
    ProviderBadge
}

/// <summary>
/// Chooses the write path for the lead capture form on save.
/// </summary>
public static class LeadCaptureDecision
{
    /// <summary>
    /// The badge path requires a non-blank barcode AND a non-blank provider name. Anything
    /// else falls back to the contact-scanner write.
    /// </summary>
    public static LeadCapturePath Decide(string? barcodeText, string? provider)
    {
        // Whitespace-only values count as missing, so a blank scan result does not pick the badge
        // path.
        var hasBarcode = !string.IsNullOrWhiteSpace(barcodeText);
        var hasProvider = !string.IsNullOrWhiteSpace(provider);
        return hasBarcode && hasProvider ? LeadCapturePath.ProviderBadge : LeadCapturePath.ContactScanner;
    }
}
