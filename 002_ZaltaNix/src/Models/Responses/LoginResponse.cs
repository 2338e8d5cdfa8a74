/*
 * Holds the deserialized login.json reply: the user's integer id, API token, role, team ids, name
 * parts, timezone and timestamps. System.Text.Json maps each snake_case key onto its property.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// Response from login.json endpoint.
/// </summary>
public class LoginResponse
{
    /// <summary>
    /// User's unique integer id. Use for sent-email <c>sender_id</c> filters.
    /// </summary>
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// This has no initializer, so it stays null when the reply lacks the key. Role behaves the
    /// same way.
    /// </summary>
    [JsonPropertyName("api_token")]
    public string ApiToken { get; set; }

    [JsonPropertyName("role")]
    public string Role { get; set; }

    /// <summary>
    /// The nullable TeamId can tell a missing value from zero. CurrentTeamId cannot, and reads 0
    /// when absent.
    /// </summary>
    [JsonPropertyName("team_id")]
    public int? TeamId { get; set; }

    [JsonPropertyName("current_team_id")]
    public int CurrentTeamId { get; set; }

    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("first_name")]
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = string.Empty;

    [JsonPropertyName("timezone")]
    public string? Timezone { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }
}
