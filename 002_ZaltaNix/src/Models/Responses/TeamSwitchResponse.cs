/*
 * Carries the user and API token returned by a team switch, bound from the user and api_token
 * keys.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses
{
    public class TeamSwitchResponse
    {
        [JsonPropertyName("user")]
        public UserResponse User { get; set; }

        [JsonPropertyName("api_token")]
        public string ApiToken { get; set; }
    }
}
