using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Models.Responses;

/// <summary>A Sinch text-message conversation with its contact and last-message summary.</summary>
public sealed class SinchConversationResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("sinch_contact_id")]
    public int? SinchContactId { get; set; }

    [JsonPropertyName("user_contact_id")]
    public int? UserContactId { get; set; }

    [JsonPropertyName("contact_name")]
    public string? ContactName { get; set; }

    [JsonPropertyName("contact_phone")]
    public string? ContactPhone { get; set; }

    [JsonPropertyName("contact_initials")]
    public string? ContactInitials { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("unread_count")]
    public int UnreadCount { get; set; }

    [JsonPropertyName("last_message_content")]
    public string? LastMessageContent { get; set; }

    [JsonPropertyName("last_message_at")]
    public DateTime? LastMessageAt { get; set; }

    [JsonPropertyName("last_read_at")]
    public DateTime? LastReadAt { get; set; }

    [JsonPropertyName("is_read")]
    public bool IsRead { get; set; } = true;

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    public SinchConversationEntity ToEntity()
    {
        var entity = new SinchConversationEntity();
        ApplyTo(entity);
        return entity;
    }

    /// <summary>Copies every server field onto the stored conversation; missing text becomes empty and a missing status "active".</summary>
    public void ApplyTo(SinchConversationEntity entity)
    {
        entity.Id = Id;
        entity.TeamId = TeamId;
        entity.UserId = UserId;
        entity.SinchContactId = SinchContactId;
        entity.UserContactId = UserContactId;
        entity.ContactName = ContactName ?? string.Empty;
        entity.ContactPhone = ContactPhone ?? string.Empty;
        entity.ContactInitials = ContactInitials ?? string.Empty;
        entity.Status = Status ?? "active";
        entity.UnreadCount = UnreadCount;
        entity.LastMessageContent = LastMessageContent;
        entity.LastMessageAt = LastMessageAt;
        entity.LastReadAt = LastReadAt;
        entity.IsRead = IsRead;
        entity.CreatedAt = CreatedAt;
        entity.UpdatedAt = UpdatedAt;
    }
}

/// <summary>
/// A Sinch message. Its mapping to the local store (SinchMessageEntity) is not written yet, so it
/// carries no fields of its own.
/// </summary>
public sealed class SinchMessageResponse
{
}

/// <summary>
/// A Sinch message template. Its mapping to the local store is not written yet, so it carries no
/// fields of its own.
/// </summary>
public sealed class SinchTemplateResponse
{
}

/// <summary>
/// A Sinch contact. Its mapping to the local store is not written yet, so it carries no fields of
/// its own.
/// </summary>
public sealed class SinchContactResponse
{
}

/// <summary>A rendered Sinch template.</summary>
public sealed class SinchRenderTemplateResponse
{
    [JsonPropertyName("content")]
    public string? Content { get; set; }
}

/// <summary>A Sinch configuration of the team; RegistrationUrl is where a user signs up for texting.</summary>
public sealed class SinchConfigurationResponse
{
    [JsonPropertyName("registration_url")]
    public string? RegistrationUrl { get; set; }
}
