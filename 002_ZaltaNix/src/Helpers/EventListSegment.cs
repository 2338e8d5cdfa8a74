namespace ZaltaNix.Helpers;

/// <summary>Segments of the event view - which segment the caller last used.</summary>
public enum EventListSegment
{
    /// <summary>
    /// Remembers which event tab the caller last had open.
    /// </summary>
    Attendees,
    Insights,
    Responses,
}
