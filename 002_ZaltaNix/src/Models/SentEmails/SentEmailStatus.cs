namespace ZaltaNix.Models.SentEmails;

/// <summary>Delivery lifecycle for a sent email.</summary>
public enum SentEmailStatus
{
    /// <summary>
    /// Lifecycle of a sent email, taken from delivery tracking.
    /// </summary>
    Created,
    Accepted,
    Scheduled,
    Delivered,
    Opened,
    Clicked,
    Failed,
    Complained,
    Canceled,
}
