namespace ZaltaNix.Models;

/// <summary>
/// One global search: up to the requested number of rows per section, with each section's full
/// match count. The default instance is the empty result.
/// </summary>
public sealed class SearchResults
{
    public List<SearchResultItem> Presentations { get; init; } = [];
    public int PresentationTotal { get; init; }
    public List<SearchResultItem> Contacts { get; init; } = [];
    public int ContactTotal { get; init; }
    public List<SearchResultItem> Attendees { get; init; } = [];
    public int AttendeeTotal { get; init; }
    public List<SearchResultItem> Customers { get; init; } = [];
    public int CustomerTotal { get; init; }

    public bool HasAnyResults =>
        Presentations.Count > 0 || Contacts.Count > 0 || Attendees.Count > 0 || Customers.Count > 0;
}
