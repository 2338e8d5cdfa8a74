namespace ZaltaNix.Helpers;

/// <summary>Where a Contact Scanner field value came from - OCR or Apollo enrichment.</summary>
public enum ContactScannerFieldSource
{
    /// <summary>
    /// Marks whether a field value was read from OCR or filled in by Apollo enrichment.
    /// </summary>
    Ocr,
    Apollo,
}
