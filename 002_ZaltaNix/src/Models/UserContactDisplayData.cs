/*
 * Builds a display-ready contact from a stored contact entity. FromEntity copies the raw fields,
 * trims optional CRM text and turns blank values into null, and formats dates. It then derives
 * location, display name and initials through ContactDisplayFormatting. Email-list eligibility is
 * recomputed on each read from Email, Status and UnsubscribedAt.
 */
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Models;

/// <summary>
/// Represents a user contact with all pre-computed display properties.
/// </summary>
public sealed class UserContactDisplayData
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; }
    /// <summary>
    /// Status defaults to "Active", and FromEntity substitutes the same value when the entity's
    /// status is null.
    /// </summary>
    public string Status { get; init; } = "Active";
    public DateTime? UnsubscribedAt { get; init; }

    /// <summary>True when the contact is eligible for the email list.</summary>
    public bool IsEligibleForEmailList =>
        UserContactListEligibility.IsEligible(Email, Status, UnsubscribedAt);

    // CRM fields
    public string? Title { get; init; }
    public string? CompanyName { get; init; }
    /// <summary>
    /// Locality and AdministrativeArea are copied as they are, without the trimming and
    /// blank-to-null step applied to the other CRM fields.
    /// </summary>
    public string? Locality { get; init; }
    public string? AdministrativeArea { get; init; }
    public string? Designation { get; init; }
    public string? Specialty { get; init; }
    public string? LeadSource { get; init; }
    public string? Npi { get; init; }
    public string? Level { get; init; }
    public string? Tier { get; init; }
    public string? Segment { get; init; }

    // Computed display properties
    public string LastContactedFormatted { get; init; } = "Never";
    /// <summary>
    /// FromEntity fills both date strings with the "MMM d, yyyy" pattern in the current culture. A
    /// missing date shows "Never" or "No date" respectively.
    /// </summary>
    public string UpdatedAtFormatted { get; init; } = "No date";
    public string Location { get; init; } = string.Empty;
    public string Initials { get; init; } = "?";
    public string DisplayName { get; init; } = "Unknown";
    public bool InCrm { get; init; }

    public static UserContactDisplayData FromEntity(UserContactEntity entity)
    {
        var name = entity.Name ?? string.Empty;
        var email = entity.Email;

        // The display name is computed once up front because both DisplayName and Initials are
        // derived from it.
        var displayName = ContactDisplayFormatting.DisplayName(name, email);

        return new UserContactDisplayData
        {
            Id = entity.Id,
            Name = name,
            Email = email,
            Status = entity.Status ?? "Active",
            UnsubscribedAt = entity.UnsubscribedAt,
            Title = NullIfEmpty(entity.Title),
            CompanyName = NullIfEmpty(entity.CompanyName),
            Locality = entity.Locality,
            AdministrativeArea = entity.AdministrativeArea,
            Designation = NullIfEmpty(entity.Designation),
            Specialty = NullIfEmpty(entity.Specialty),
            LeadSource = NullIfEmpty(entity.LeadSource),
            Npi = NullIfEmpty(entity.Npi),
            Level = NullIfEmpty(entity.Level),
            Tier = NullIfEmpty(entity.Tier),
            Segment = NullIfEmpty(entity.Segment),
            InCrm = entity.InCrm,
            LastContactedFormatted = entity.LastContactedAt?.ToString("MMM d, yyyy") ?? "Never",
            UpdatedAtFormatted = entity.UpdatedAt?.ToString("MMM d, yyyy") ?? "No date",
            Location = ContactDisplayFormatting.FormatLocation(entity.Locality, entity.AdministrativeArea),
            Initials = ContactDisplayFormatting.Initials(displayName),
            DisplayName = displayName
        };
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null, and any other text is trimmed; for example, "
    /// Gold " becomes "Gold".
    /// </summary>
    private static string? NullIfEmpty(string? s) =>
        string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
