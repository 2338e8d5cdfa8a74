namespace ZaltaNix.Data.Entities;

/// <summary>
/// Cached SMS message of a Sinch conversation. Id is the persistable id resolved from the server
/// message, so a resync finds rows already stored.
/// </summary>
public class SinchMessageEntity
{
    public string Id { get; set; } = string.Empty;
    public int ConversationId { get; set; }
    public string Text { get; set; } = string.Empty;
    public string Sender { get; set; } = string.Empty;
    public bool IsFromMe { get; set; }
    public DateTime SentAt { get; set; }
}
