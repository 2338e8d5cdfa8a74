/*
 * Plain EF Core row with no behaviour: a string key, nullable address, phone and fax columns,
 * flags for the kinds of address and an optional update time.
 */
namespace ZaltaNix.Data.Entities;

/// <summary>
/// CRM address of an account, synced for the presentation bridge; Id is the CRM's string id.
/// </summary>
public class CrmAddressEntity
{
    /// <summary>
    /// Key by EF convention; a string key gets no generated value, so the CRM id must be set before
    /// saving.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// No relationship to an account is configured in the context; this is a plain nullable column.
    /// </summary>
    public string? AccountId { get; set; }
    public string? Source { get; set; }
    public string? Full { get; set; }
    public string? Slug { get; set; }
    public string? Line1 { get; set; }
    public string? Line2 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }
    public string? Phone { get; set; }
    public string? Phone2 { get; set; }
    public string? Fax { get; set; }
    public string? Fax2 { get; set; }
    public bool IsBilling { get; set; }
    public bool IsBusiness { get; set; }
    public bool IsHome { get; set; }
    public bool IsInactive { get; set; }
    public bool IsMailing { get; set; }
    public bool IsPrimary { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
