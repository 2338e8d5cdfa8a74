namespace ZaltaNix.Data.Entities;

/// <summary>
/// Cached Sinch contact (a person who opted in to SMS), listed by name when a conversation is
/// started.
/// </summary>
public class SinchContactEntity
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
