namespace ZaltaNix.Helpers;

/// <summary>How an OCR lead capture was made.</summary>
public enum LeadCapturePath
{
    /// <summary>Capture triggered from the provider OCR action.</summary>
    ProviderBadge,
    /// <summary>Capture triggered from the Contact Scanner.</summary>
    ContactScanner,
}
