using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// A CRM address record. Its mapping to the local store (CrmAddressEntity) is not written yet.
/// </summary>
public sealed class CrmAddressResponse
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;
}

/// <summary>
/// A CRM user record. Its mapping to the local store (CrmUserEntity) is not written yet.
/// </summary>
public sealed class CrmUserResponse
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;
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
