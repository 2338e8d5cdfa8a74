namespace ZaltaNix.Data.Entities;

/// <summary>
/// Links a customer chosen as current to the device session that was active at the time.
/// </summary>
public class CustomerDeviceSessionEntity
{
    public int Id { get; set; }
    public string CustomerId { get; set; } = string.Empty;
    public string SessionId { get; set; } = string.Empty;
}
