/*
 * Records one device session row, keyed by a new GUID string, with start, end and duration, an
 * optional presentation or playlist link, and a related CRM object.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ZaltaNix.Data.Entities;

public class DeviceSessionEntity
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public int? PresentationId { get; set; }

    [Column("playlist_uuid")]
    public string? PlaylistUuid { get; set; }
    public bool Current { get; set; } = false;

    public DateTime? StartedAt { get; set; }
    public DateTime? EndedAt { get; set; }
    public DateTime? Timestamp { get; set; }
    public long DurationMs { get; set; }

    /// <summary>
    /// The Column attributes store these two properties and PlaylistUuid under snake_case column
    /// names that differ from the property names.
    /// </summary>
    [Column("related_object")]
    public string? CrmRelatedObject { get; set; }

    [Column("related_object_id")]
    public string? CrmRelatedId { get; set; }

    public string? Data { get; set; }
    public string? Customers { get; set; }
}
