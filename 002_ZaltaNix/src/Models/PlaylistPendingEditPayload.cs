/*
 * Holds the fields of a playlist edit, using snake_case JSON names except for "newIndex". Every
 * property is nullable, so one shape can hold edits that leave some fields unset.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models;

/// <summary>
/// JSON shape for playlist edits queued while offline.
/// </summary>
public sealed class PlaylistPendingEditPayload
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    [JsonPropertyName("source_playlist_uuid")]
    public string? SourcePlaylistUuid { get; set; }

    [JsonPropertyName("playlist_uuid")]
    public string? PlaylistUuid { get; set; }

    [JsonPropertyName("presentation_id")]
    public int? PresentationId { get; set; }

    [JsonPropertyName("newIndex")]
    public int? NewIndex { get; set; }
}
