/*
 * JSON body carrying a single start_at value as a 64-bit integer.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Requests;

public sealed class UserContactCrmSyncStartRequest
{
    [JsonPropertyName("start_at")]
    public long StartAt { get; set; }
}
