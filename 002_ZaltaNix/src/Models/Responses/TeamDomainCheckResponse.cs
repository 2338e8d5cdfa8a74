/*
 * Holds the team domain check reply; RequiresSSO reads false when the key is missing, and Provider
 * and Domain may stay null.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// Response from sessions.team_domain_check endpoint.
/// </summary>
public class TeamDomainCheckResponse
{
    [JsonPropertyName("requires_sso")]
    public bool RequiresSSO { get; set; }

    [JsonPropertyName("provider")]
    public string? Provider { get; set; }

    [JsonPropertyName("domain")]
    public string? Domain { get; set; }
}
