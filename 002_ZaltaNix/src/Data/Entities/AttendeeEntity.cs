namespace ZaltaNix.Data.Entities;
#pragma warning disable CS1591

/// <summary>
/// Local copy of an event attendee from the API, plus display helpers used by the kiosk lists.
/// </summary>
public class AttendeeEntity
{
    /// <summary>
    /// HTTP status code from the sync operation.
    /// </summary>
    public int HttpStatus { get; set; }

    /// <summary>
    /// Primary key.
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Owning team ID from the API.
    /// </summary>
    public int TeamId { get; set; }

    /// <summary>
    /// Remote event ID from the API — the event this attendee belongs to.
    /// </summary>
    public int EventId { get; set; }

    /// <summary>
    /// User ID from the API. Null if not user-attributed.
    /// </summary>
    public int? UserId { get; set; }

    /// <summary>
    /// Attendee type from the API.
    /// </summary>
    public string? Type { get; set; }

    /// <summary>
    /// Current status from the API.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Salutation from the API (Mr, Ms, Dr, etc). Null if not provided.
    /// </summary>
    public string? Salutation { get; set; }

    /// <summary>
    /// First name from the API.
    /// </summary>
    public string? FirstName { get; set; }

    /// <summary>
    /// Last name from the API.
    /// </summary>
    public string? LastName { get; set; }

    /// <summary>
    /// Full name from the API.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// URL-friendly slug for the attendee.
    /// </summary>
    public string? Slug { get; set; }

    /// <summary>
    /// Professional degree from the API (MD, PhD, etc). Null if not provided.
    /// </summary>
    public string? Degree { get; set; }

    /// <summary>
    /// Job title/designation from the API. Null if not provided.
    /// </summary>
    public string? Designation { get; set; }

    /// <summary>
    /// Medical specialty from the API. Null if not provided.
    /// </summary>
    public string? Specialty { get; set; }

    /// <summary>
    /// National Provider Identifier from the API. Null if not provided.
    /// </summary>
    public string? Npi { get; set; }

    /// <summary>
    /// Industry from the API. Null if not provided.
    /// </summary>
    public string? Industry { get; set; }

    /// <summary>
    /// Company/organization from the API. Null if not provided.
    /// </summary>
    public string? Company { get; set; }

    /// <summary>
    /// Professional title from the API. Null if not provided.
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// Email address from the API.
    /// </summary>
    public string? Email { get; set; }

    /// <summary>
    /// Phone number from the API. Null if not provided.
    /// </summary>
    public string? Phone { get; set; }

    /// <summary>
    /// Mobile phone from the API. Null if not provided.
    /// </summary>
    public string? MobilePhone { get; set; }

    /// <summary>
    /// LinkedIn profile URL from the API. Null if not provided.
    /// </summary>
    public string? LinkedinUrl { get; set; }

    /// <summary>
    /// Full address from the API. Null if not provided.
    /// </summary>
    public string? Address { get; set; }

    /// <summary>
    /// Street address line 1 from the API. Null if not provided.
    /// </summary>
    public string? Street1 { get; set; }

    /// <summary>
    /// Street address line 2 from the API. Null if not provided.
    /// </summary>
    public string? Street2 { get; set; }

    /// <summary>
    /// City from the API. Null if not provided.
    /// </summary>
    public string? City { get; set; }

    /// <summary>
    /// State from the API. Null if not provided.
    /// </summary>
    public string? State { get; set; }

    /// <summary>
    /// Postal code from the API. Null if not provided.
    /// </summary>
    public string? PostalCode { get; set; }

    /// <summary>
    /// Country from the API. Null if not provided.
    /// </summary>
    public string? Country { get; set; }

    /// <summary>
    /// Free-text note from the API. Null if not provided.
    /// </summary>
    public string? Note { get; set; }

    /// <summary>
    /// Badge ID from the API.
    /// </summary>
    public string? BadgeId { get; set; }

    /// <summary>
    /// Physical card ID from the API. Null if not provided.
    /// </summary>
    public string? CardId { get; set; }

    /// <summary>
    /// Entry method from the API (badge scan, manual entry, business card, etc).
    /// </summary>
    public string? Source { get; set; }

    /// <summary>
    /// Form response ID from the API. Null if none.
    /// </summary>
    public int? FormResponseId { get; set; }

    /// <summary>
    /// Remote CRM object type from the API (Contact, Lead, etc). Null if not linked to external CRM.
    /// </summary>
    public string? CrmObjectType { get; set; }

    /// <summary>
    /// Remote CRM object ID from the API. Null if not linked.
    /// </summary>
    public string? CrmObjectId { get; set; }

    /// <summary>
    /// Full remote CRM object JSON from the API. Null if not linked.
    /// </summary>
    public string? CrmObject { get; set; }

    /// <summary>
    /// Remote user_contact ID from the API. Null if none.
    /// </summary>
    public int? UserContactId { get; set; }

    /// <summary>
    /// Remote user ID who checked in. Null if not checked in.
    /// </summary>
    public int? CheckedInById { get; set; }

    /// <summary>
    /// When the remote API marked this attendee checked in. Null if not checked in.
    /// </summary>
    public DateTime? CheckedInAt { get; set; }

    /// <summary>
    /// When the remote API marked this attendee checked out. Null if not checked out.
    /// </summary>
    public DateTime? CheckedOutAt { get; set; }

    /// <summary>
    /// When the remote API marked this attendee as declined. Null if not declined.
    /// </summary>
    public DateTime? DeclinedAt { get; set; }

    /// <summary>
    /// When the client last updated this record locally. Separate from remote updated_at.
    /// </summary>
    public DateTime? LocalUpdatedAt { get; set; }

    /// <summary>
    /// Local creation timestamp.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Local last-modified timestamp.
    /// </summary>
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Remote content hash, used for delta sync detection.
    /// </summary>
    public string? RemoteHash { get; set; }

    /// <summary>
    /// Local content hash, compared with <see cref="RemoteHash"/>.
    /// </summary>
    public string LocalHash { get; set; } = string.Empty;

    /// <summary>
    /// Clearbit enrichment ID from the API.
    /// </summary>
    public string? ClearbitId { get; set; }

    /// <summary>
    /// Clearbit person enrichment data (JSON) from the API.
    /// </summary>
    public string? ClearbitData { get; set; }

    /// <summary>
    /// Clearbit company ID from the API.
    /// </summary>
    public string? ClearbitCompanyId { get; set; }

    /// <summary>
    /// Full Clearbit company enrichment data (JSON) from the API.
    /// </summary>
    public string? ClearbitCompanyData { get; set; }

    /// <summary>
    /// Arbitrary attendee field bag (JSON object) from the API. Null if no extra fields.
    /// </summary>
    public string? Data { get; set; }

    /// <summary>
    /// Attendee URL from the server.
    /// </summary>
    public string? MobilelockUrl { get; set; }

    /// <summary>
    /// Display name of the team member who created this attendee.
    /// </summary>
    public string? CreatedByUserName { get; set; }

    /// <summary>
    /// Path or URL to the attendee's headshot. Null when none is known.
    /// </summary>
    public string? PhotoUrl { get; set; }

    /// <summary>
    /// True when a headshot is available. Drives the avatar's initials-vs-photo branch in the UI.
    /// </summary>
    public bool HasPhoto => !string.IsNullOrWhiteSpace(PhotoUrl);

    /// <summary>
    /// Best available name: the full name, else first and last name, else email, else "Unknown".
    /// </summary>
    public string DisplayName
    {
        // Whitespace-only values count as absent throughout, so a name of "  " falls through to
        // the next source.
        get
        {
            if (!string.IsNullOrWhiteSpace(Name))
            {
                return Name;
            }

            // Concatenation with null yields an empty part, so a missing first or last name leaves
            // only the other, e.g. null + " " + "Lee" trims to "Lee".
            var combined = (FirstName + " " + LastName).Trim();
            // An empty or whitespace email is returned as is; only a null email becomes "Unknown".
            return string.IsNullOrWhiteSpace(combined) ? Email ?? "Unknown" : combined;
        }
    }

    /// <summary>
    /// Row label for lists: when an email exists, append " - email" to the display name.
    /// </summary>
    public string RowDisplayName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Email))
                return $"{DisplayName} - {Email}";
            return DisplayName;
        }
    }

    /// <summary>
    /// Subtitle line under the name on the kiosk. Prefers Title at Company; falls back to whichever
    /// is present, or a placeholder when neither is.
    /// </summary>
    public string DisplaySubtitle
    {
        // Whitespace-only title or company is treated as missing, so "  " never yields a dangling
        // " at ".
        get
        {
            var hasTitle = !string.IsNullOrWhiteSpace(Title);
            var hasCompany = !string.IsNullOrWhiteSpace(Company);
            if (hasTitle && hasCompany) return $"{Title} at {Company}";
            if (hasTitle) return Title!;
            if (hasCompany) return Company!;
            return "No additional information";
        }
    }

    /// <summary>
    /// Best contact channel: email, then mobile phone, then phone. Empty when none was captured.
    /// </summary>
    public string PrimaryContact
    {
        // Order matters: email always wins over mobile, and mobile over the landline, even when
        // all three are present.
        get
        {
            if (!string.IsNullOrWhiteSpace(Email)) return Email!;
            if (!string.IsNullOrWhiteSpace(MobilePhone)) return MobilePhone!;
            if (!string.IsNullOrWhiteSpace(Phone)) return Phone!;
            return string.Empty;
        }
    }

    /// <summary>
    /// "Added by X" caption. Empty when the creator's name is unknown.
    /// </summary>
    public string AddedByCaption =>
        string.IsNullOrWhiteSpace(CreatedByUserName)
            ? string.Empty
            : $"Added by {CreatedByUserName}";

    /// <summary>
    /// True when this attendee has a positive form response id.
    /// </summary>
    public bool HasFormResponse => FormResponseId is > 0;

    /// <summary>Up to two initials shown when no headshot is available.</summary>
    public string Initials
    {
        // Initials come from DisplayName, so a name-less attendee gets the first letter of the
        // email, or "U" for "Unknown".
        get
        {
            var name = DisplayName;
            // RemoveEmptyEntries drops runs of spaces, so "Ann  Lee" still gives "AL" and never
            // indexes an empty word.
            var words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length >= 2)
            {
                // Only the first two words count: "Mary Ann Lee" gives "MA".
                return $"{words[0][0]}{words[1][0]}".ToUpperInvariant();
            }

            // Every word left after the split is non-empty; "?" is reached only when DisplayName
            // is empty or spaces, such as an empty email.
            return words.Length == 1 && words[0].Length > 0
                ? words[0][0].ToString().ToUpperInvariant()
                : "?";
        }
    }

    /// <summary>
    /// Short summary of where this attendee is in the check-in process.
    /// </summary>
    public string StatusIndicator
    {
        // Checked the most final state first: a declined attendee shows "Declined" even with
        // check-in and check-out times set.
        get
        {
            if (DeclinedAt.HasValue) return "Declined";
            if (CheckedOutAt.HasValue) return "Checked Out";
            if (CheckedInAt.HasValue) return "Checked In";
            // With no timestamps, the raw API status string is shown as is.
            if (!string.IsNullOrWhiteSpace(Status)) return Status!;
            return string.Empty;
        }
    }

    /// <summary>
    /// Color key for the status chip (red / orange / green / blue).
    /// </summary>
    public string StatusColorKey
    {
        // Keep the same precedence as StatusIndicator so the chip color matches its label; every
        // attendee without timestamps is blue, whatever the Status text.
        get
        {
            if (DeclinedAt.HasValue) return "red";
            if (CheckedOutAt.HasValue) return "orange";
            if (CheckedInAt.HasValue) return "green";
            return "blue";
        }
    }
}
