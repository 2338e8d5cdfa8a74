/*
 * Lists each text filter of UserContactSearchCriteria once, pairing a column name, a chip prefix
 * and a match kind with delegates that read and write the matching property. The criteria code
 * walks All instead of naming properties. All therefore decides which fields are cloned, trimmed,
 * tested for activity and shown as chips, and in what order.
 */
namespace ZaltaNix.Models;

internal sealed record UserContactTextField(
    string SqlColumn,
    string ChipPrefix,
    UserContactTextMatch Match,
    Func<UserContactSearchCriteria, string> Get,
    Action<UserContactSearchCriteria, string> Set)
{
    /// <summary>
    /// ContactType and ContactRole are also exposed on their own. Static fields initialize in
    /// declaration order, so both must stay above All, or All would hold nulls in their slots.
    /// </summary>
    public static readonly UserContactTextField ContactType = new(
        "ContactType",
        "Contact type",
        UserContactTextMatch.Contains,
        c => c.ContactType,
        (c, v) => c.ContactType = v);

    public static readonly UserContactTextField ContactRole = new(
        "contact_role",
        "Contact role",
        UserContactTextMatch.Contains,
        c => c.ContactRole,
        (c, v) => c.ContactRole = v);

    /// <summary>
    /// SqlColumn values are written out per field and do not always match the property name; for
    /// example, CompanyName maps to company and Street maps to Address1. Most fields use Contains,
    /// while Email, Territory (Exact) and Npi each get their own match kind.
    /// </summary>
    public static readonly UserContactTextField[] All =
    [
        new("FirstName", "First name", UserContactTextMatch.Contains, c => c.FirstName, (c, v) => c.FirstName = v),
        new("LastName", "Last name", UserContactTextMatch.Contains, c => c.LastName, (c, v) => c.LastName = v),
        new("Email", "Email", UserContactTextMatch.Email, c => c.Email, (c, v) => c.Email = v),
        new("Title", "Title", UserContactTextMatch.Contains, c => c.Title, (c, v) => c.Title = v),
        new("company", "Company", UserContactTextMatch.Contains, c => c.CompanyName, (c, v) => c.CompanyName = v),
        ContactType,
        ContactRole,
        new("Level", "Level", UserContactTextMatch.Contains, c => c.Level, (c, v) => c.Level = v),
        new("Territory", "Territory", UserContactTextMatch.Exact, c => c.Territory, (c, v) => c.Territory = v),
        new("Npi", "NPI", UserContactTextMatch.Npi, c => c.Npi, (c, v) => c.Npi = v),
        new("Designation", "Designation", UserContactTextMatch.Contains, c => c.Designation, (c, v) => c.Designation = v),
        new("Specialty", "Specialty", UserContactTextMatch.Contains, c => c.Specialty, (c, v) => c.Specialty = v),
        new("ExternalId", "External ID", UserContactTextMatch.Contains, c => c.ExternalId, (c, v) => c.ExternalId = v),
        new("LeadSource", "Lead source", UserContactTextMatch.Contains, c => c.LeadSource, (c, v) => c.LeadSource = v),
        new("Segment", "Segment", UserContactTextMatch.Contains, c => c.Segment, (c, v) => c.Segment = v),
        new("Tier", "Tier", UserContactTextMatch.Contains, c => c.Tier, (c, v) => c.Tier = v),
        new("Address1", "Street", UserContactTextMatch.Contains, c => c.Street, (c, v) => c.Street = v),
        new("city", "City", UserContactTextMatch.Contains, c => c.City, (c, v) => c.City = v),
        new("state", "State", UserContactTextMatch.Contains, c => c.State, (c, v) => c.State = v),
        new("Country", "Country", UserContactTextMatch.Contains, c => c.Country, (c, v) => c.Country = v),
    ];
}
