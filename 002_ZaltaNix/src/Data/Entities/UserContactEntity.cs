/*
 * Contact record owned by a team and a user. Some properties carry [Column] names that differ from
 * the property name, and the rest use the mapper's own naming. InCrm, DisplayLabel and
 * ShowEmailSecondary are derived from the stored fields for display.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ZaltaNix.Data.Entities;

public class UserContactEntity
{
    public int Id { get; set; }
    public int TeamId { get; set; }
    public int UserId { get; set; }

    public string? Greeting { get; set; }
    public string? Salutation { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Suffix { get; set; }
    public string? Title { get; set; }
    public string? Designation { get; set; }
    public string? Name { get; set; }
    public string? Slug { get; set; }
    public string? Initials { get; set; }

    public string? Email { get; set; }

    /// <summary>
    /// Explicit names map CompanyName to company, Locality to city, AdministrativeArea to state and
    /// LastContactedAt to last_contacted_date.
    /// </summary>
    [Column("unsubscribed_at")]
    public DateTime? UnsubscribedAt { get; set; }

    [Column("company")]
    public string? CompanyName { get; set; }

    public string? Phone { get; set; }
    public string? MobilePhone { get; set; }
    public string? Address { get; set; }

    public string? CrmProvider { get; set; }
    public string? CrmObject { get; set; }
    public string? CrmObjectId { get; set; }
    public string? Specialty { get; set; }
    public string? Npi { get; set; }

    public string? EmailDeliverabilityStatus { get; set; }

    public string? Level { get; set; }
    public string? Tier { get; set; }
    public string? Segment { get; set; }
    public string? LeadSource { get; set; }
    public string? Territory { get; set; }
    public string? ContactType { get; set; }

    [Column("contact_role")]
    public string? ContactRole { get; set; }
    public string? Industry { get; set; }
    public string? Note { get; set; }
    public string? LinkedinUrl { get; set; }
    public string? ExternalId { get; set; }
    public string? Data { get; set; }

    [Column("last_contacted_date")]
    public DateTime? LastContactedAt { get; set; }

    public bool CanBeDeleted { get; set; }

    /// <summary>
    /// Tests for null or "" only, so a whitespace CrmObjectId counts as being in the CRM. It has no
    /// [NotMapped] attribute.
    /// </summary>
    public bool InCrm => !String.IsNullOrEmpty(CrmObjectId);

    public string? Address1 { get; set; }
    public string? Address2 { get; set; }

    [Column("city")]
    public string? Locality { get; set; }

    [Column("state")]
    public string? AdministrativeArea { get; set; }

    public string? PostalCode { get; set; }
    public string? Country { get; set; }

    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime? SyncedAt { get; set; }

    /// <summary>Main list label: Name, else First + Last, else email.</summary>
    [NotMapped]
    public string DisplayLabel
    {
        // Example: with Name null, FirstName "A" and LastName null, "A " trims to "A". If all
        // three are empty, the label is the trimmed Email, or "" when Email is null.
        get
        {
            if (!string.IsNullOrWhiteSpace(Name))
            {
                return Name!.Trim();
            }

            var person = $"{FirstName} {LastName}".Trim();
            if (!string.IsNullOrEmpty(person))
            {
                return person;
            }

            return Email?.Trim() ?? string.Empty;
        }
    }

    /// <summary>
    /// False when the label fell back to the email, since the two then compare equal ignoring case;
    /// true when Name or the first and last names produce a different label.
    /// </summary>
    [NotMapped]
    public bool ShowEmailSecondary
        => !string.IsNullOrWhiteSpace(Email)
           && !string.Equals(DisplayLabel, Email!.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Uuid, Status, GreetingType and Source start with fixed default values.
    /// </summary>
    public string Uuid { get; set; } = string.Empty;

    public string Status { get; set; } = "Active";

    public string GreetingType { get; set; } = "Formal";

    public string Source { get; set; } = "ML";
}
