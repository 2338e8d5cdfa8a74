using System.Text.Json;
using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Models.Responses;

/// <summary>A CRM address record of an account.</summary>
public sealed class CrmAddressResponse
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("account_id")]
    public string? AccountId { get; set; }

    [JsonPropertyName("source")]
    public string? Source { get; set; }

    [JsonPropertyName("full")]
    public string? Full { get; set; }

    [JsonPropertyName("slug")]
    public string? Slug { get; set; }

    [JsonPropertyName("line1")]
    public string? Line1 { get; set; }

    [JsonPropertyName("line2")]
    public string? Line2 { get; set; }

    [JsonPropertyName("city")]
    public string? City { get; set; }

    [JsonPropertyName("state")]
    public string? State { get; set; }

    [JsonPropertyName("zip_code")]
    public string? ZipCode { get; set; }

    [JsonPropertyName("country")]
    public string? Country { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("phone2")]
    public string? Phone2 { get; set; }

    [JsonPropertyName("fax")]
    public string? Fax { get; set; }

    [JsonPropertyName("fax2")]
    public string? Fax2 { get; set; }

    [JsonPropertyName("is_billing")]
    public bool IsBilling { get; set; }

    [JsonPropertyName("is_business")]
    public bool IsBusiness { get; set; }

    [JsonPropertyName("is_home")]
    public bool IsHome { get; set; }

    [JsonPropertyName("is_inactive")]
    public bool IsInactive { get; set; }

    [JsonPropertyName("is_mailing")]
    public bool IsMailing { get; set; }

    [JsonPropertyName("is_primary")]
    public bool IsPrimary { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>The stored address; the key is the CRM's own id.</summary>
    public CrmAddressEntity ToEntity() => new()
    {
        Id = Id,
        AccountId = AccountId,
        Source = Source,
        Full = Full,
        Slug = Slug,
        Line1 = Line1,
        Line2 = Line2,
        City = City,
        State = State,
        ZipCode = ZipCode,
        Country = Country,
        Phone = Phone,
        Phone2 = Phone2,
        Fax = Fax,
        Fax2 = Fax2,
        IsBilling = IsBilling,
        IsBusiness = IsBusiness,
        IsHome = IsHome,
        IsInactive = IsInactive,
        IsMailing = IsMailing,
        IsPrimary = IsPrimary,
        UpdatedAt = UpdatedAt,
    };
}

/// <summary>A CRM user record (a member of the CRM org).</summary>
public sealed class CrmUserResponse
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("is_active")]
    public bool IsActive { get; set; } = true;

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("slug")]
    public string? Slug { get; set; }

    [JsonPropertyName("first_name")]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("username")]
    public string? Username { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("company_name")]
    public string? CompanyName { get; set; }

    [JsonPropertyName("profile_id")]
    public string? ProfileId { get; set; }

    [JsonPropertyName("profile_name")]
    public string? ProfileName { get; set; }

    [JsonPropertyName("role_id")]
    public string? RoleId { get; set; }

    [JsonPropertyName("role_name")]
    public string? RoleName { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>The stored user; the key is the CRM's own id.</summary>
    public CrmUserEntity ToEntity() => new()
    {
        Id = Id,
        IsActive = IsActive,
        Name = Name,
        Slug = Slug,
        FirstName = FirstName,
        LastName = LastName,
        Email = Email,
        Username = Username,
        Phone = Phone,
        Title = Title,
        CompanyName = CompanyName,
        ProfileId = ProfileId,
        ProfileName = ProfileName,
        RoleId = RoleId,
        RoleName = RoleName,
        UpdatedAt = UpdatedAt,
    };
}

/// <summary>
/// Result of a CRM query, passed back to the presentation bridge unchanged: every member of the
/// server's JSON object is kept and written out again as it came.
/// </summary>
public sealed class CrmQueryResult
{
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Values { get; set; } = new();
}
