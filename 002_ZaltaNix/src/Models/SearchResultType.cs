using ZaltaNix.Services;

namespace ZaltaNix.Models;

/// <summary>Entity kind of a search hit. Lets the UI icon the row and route the double-click.</summary>
public enum SearchResultType
{
    /// <summary>
    /// Drives the row icon and where a double-click on the hit navigates.
    /// </summary>
    Presentation,
    Contact,
    Attendee,
    Customer,
}
