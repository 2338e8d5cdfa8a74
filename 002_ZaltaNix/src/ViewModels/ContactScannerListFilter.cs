namespace ZaltaNix.ViewModels;

/// <summary>Which scans appear in the Contact Scanner list.</summary>
public enum ContactScannerListFilter
{
    /// <summary>
    /// Mine and Others split the scan list by who captured each scan.
    /// </summary>
    All,
    Mine,
    Others,
}
