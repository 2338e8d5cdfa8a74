namespace ZaltaNix.Services;

/// <summary>Which validation the enrichment service should apply.</summary>
public enum ProviderValidationKind
{
    /// <summary>No scan-time validation.</summary>
    None,

    /// <summary>
    /// These values select which part of the last name is validated at scan time.
    /// </summary>
    FirstLetterOfLastName,
    LastName,
}
