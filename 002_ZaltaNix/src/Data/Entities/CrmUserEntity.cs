namespace ZaltaNix.Data.Entities;

/// <summary>
/// CRM user (a member of the CRM org, e.g. a Salesforce user) synced for the presentation bridge;
/// Id is the CRM's own string id.
/// </summary>
public class CrmUserEntity
{
    public string Id { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public string? Name { get; set; }
    public string? Slug { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? Username { get; set; }
    public string? Phone { get; set; }
    public string? Title { get; set; }
    public string? CompanyName { get; set; }
    public string? ProfileId { get; set; }
    public string? ProfileName { get; set; }
    public string? RoleId { get; set; }
    public string? RoleName { get; set; }
    public DateTime? UpdatedAt { get; set; }

    /// <summary>Copies every column but the key from a freshly fetched row.</summary>
    public void CopyFrom(CrmUserEntity source)
    {
        IsActive = source.IsActive;
        Name = source.Name;
        Slug = source.Slug;
        FirstName = source.FirstName;
        LastName = source.LastName;
        Email = source.Email;
        Username = source.Username;
        Phone = source.Phone;
        Title = source.Title;
        CompanyName = source.CompanyName;
        ProfileId = source.ProfileId;
        ProfileName = source.ProfileName;
        RoleId = source.RoleId;
        RoleName = source.RoleName;
        UpdatedAt = source.UpdatedAt;
    }
}
