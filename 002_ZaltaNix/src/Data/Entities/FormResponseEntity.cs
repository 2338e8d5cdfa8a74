using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace ZaltaNix.Data.Entities;

/// <summary>
/// One form-response bundle: the raw answer JSON for a single attendee and form submission.
/// </summary>
public class FormResponseEntity
{
    /// <summary>
    /// Form response id. Primary key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Form id.
    /// </summary>
    public int FormId { get; set; }

    /// <summary>
    /// Event id this response was captured at.
    /// </summary>
    public int EventId { get; set; }

    /// <summary>
    /// Attendee this bundle belongs to. Mirrors <see cref="AttendeeEntity.Id"/>.
    /// </summary>
    public string AttendeeId { get; set; } = string.Empty;

    /// <summary>
    /// Raw responses JSON.
    /// </summary>
    public string Responses { get; set; } = "{}";

    /// <summary>
    /// Submit timestamp.
    /// </summary>
    public DateTime SubmittedAt { get; set; } = DateTime.UtcNow;
}
