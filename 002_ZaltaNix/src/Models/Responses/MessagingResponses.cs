using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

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

/// <summary>A Sinch message of a conversation.</summary>
public sealed class SinchMessageResponse
{
    /// <summary>Kept as text whether the server sends a number or a string.</summary>
    [JsonPropertyName("id")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? Id { get; set; }

    [JsonPropertyName("content")]
    public string? Content { get; set; }

    [JsonPropertyName("sender")]
    public string? Sender { get; set; }

    [JsonPropertyName("is_from_me")]
    public bool IsFromMe { get; set; }

    [JsonPropertyName("sent_at")]
    public DateTime? SentAt { get; set; }

    /// <summary>
    /// The server id; without one, a key made from the conversation, send time, sender and text,
    /// so the same message gets the same key on every sync.
    /// </summary>
    public string ResolvePersistableId(int conversationId) =>
        !string.IsNullOrWhiteSpace(Id)
            ? Id.Trim()
            : $"{conversationId}-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{SentAt:O}|{Sender}|{Content}")))[..16];

    /// <summary>A stored message keyed by <see cref="ResolvePersistableId"/>; a missing send time becomes now.</summary>
    public SinchMessageEntity ToEntity(int conversationId) => new()
    {
        Id = ResolvePersistableId(conversationId),
        ConversationId = conversationId,
        Text = Content ?? string.Empty,
        Sender = Sender ?? string.Empty,
        IsFromMe = IsFromMe,
        SentAt = SentAt ?? DateTime.UtcNow,
    };
}

/// <summary>A Sinch message template.</summary>
public sealed class SinchTemplateResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("content")]
    public string? Content { get; set; }

    [JsonPropertyName("is_active")]
    public bool IsActive { get; set; } = true;

    [JsonPropertyName("has_shared_link_tag")]
    public bool HasSharedLinkTag { get; set; }

    public SinchTemplateEntity ToEntity() => new()
    {
        Id = Id,
        Name = Name ?? string.Empty,
        Content = Content ?? string.Empty,
        IsActive = IsActive,
        HasSharedLinkTag = HasSharedLinkTag,
    };
}

/// <summary>A Sinch contact (a person who opted in to SMS).</summary>
public sealed class SinchContactResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    public SinchContactEntity ToEntity() => new() { Id = Id, Name = Name ?? string.Empty };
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
