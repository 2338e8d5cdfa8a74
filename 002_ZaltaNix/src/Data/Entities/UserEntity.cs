/*
 * User record holding profile, role and team fields. FullName is derived from the first and last
 * names and ignores Name.
 */
using System;

namespace ZaltaNix.Data.Entities;

public class UserEntity
{
    public int Id { get; set; }
    public int TeamId { get; set; }
    /// <summary>
    /// Role and CurrentTeamRole are separate nullable strings; nothing here keeps them in step.
    /// </summary>
    public string? Role { get; set; }

    public string Email { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? Timezone { get; set; }
    public string? Locale { get; set; }
    public string? Title { get; set; }
    public string Country { get; set; } = string.Empty;
    public string? Region { get; set; }
    public string? District { get; set; }
    public string? Territory { get; set; }
    public string? CrmProvider { get; set; }
    public string? Hmac { get; set; }
    public bool AskForReview { get; set; } = false;
    public bool ScannerEnabled { get; set; }
    public string DefaultGreetingType { get; set; } = string.Empty;
    public string? CalendarUrl { get; set; }
    public string? SalesforceProfileId { get; set; }
    public string? SalesforceProfileName { get; set; }
    /// <summary>
    /// Both timestamps default to DateTime.UtcNow at construction, so a new instance already has
    /// them set.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    public string? CurrentTeamRole { get; set; }
    public bool IsEmployee { get; set; }
    public bool IsSuperAdmin { get; set; }
    public bool IsDebugMode { get; set; }
    public string? PhotoUrl { get; set; }

    public int MaxRecordsFromCrm { get; set; }

    /// <summary>
    /// Example: FirstName "" and LastName "B" give "B"; when both are empty the result is "".
    /// </summary>
    public string FullName => $"{FirstName} {LastName}".Trim();

    public bool CanUseHaystack { get; set; }

    public bool IsCurrentUser { get; set; }
}
