namespace ZaltaNix.Data.Entities;

/// <summary>
/// Local cache of a business card from the contact scanner; ResponseJson archives the whole
/// server response the row was built from.
/// </summary>
public sealed class ScannedContactEntity
{
    public int Id { get; set; }
    public int TeamId { get; set; }

    /// <summary>User who scanned the card.</summary>
    public int UserId { get; set; }

    public string? ScannedByName { get; set; }
    public string? DisplayName { get; set; }
    public string? CompanyName { get; set; }
    public string? JobTitle { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? MatchStatus { get; set; }
    public string? Status { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ImageUrl { get; set; }
    public string ResponseJson { get; set; } = "{}";
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
