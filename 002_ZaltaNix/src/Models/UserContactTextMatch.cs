namespace ZaltaNix.Models;

/// <summary>How a contact search text is matched.</summary>
internal enum UserContactTextMatch
{
    /// <summary>
    /// Chooses how the contact search text is compared against stored contacts.
    /// </summary>
    Contains,
    Email,
    Npi,
    Exact,
}
