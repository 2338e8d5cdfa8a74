namespace ZaltaNix.Helpers;

/// <summary>Stable row keys for the Contact Scanner grid. Value binds to <c>Tag</c> on the UI row header (e.g. <c>"Name"</c>, <c>"LinkedinUrl"</c>).</summary>
public enum ContactScannerFieldKey
{
    /// <summary>
    /// Row keys are matched against the row header Tag as text, so renaming a member breaks that
    /// binding.
    /// </summary>
    Name,
    JobTitle,
    CompanyName,
    Email,
    Phone,
    LinkedinUrl,
    Address,
}
