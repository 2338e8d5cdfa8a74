/*
 * A search result row whose fields are fixed at creation, except IsCurrent. The toolkit's
 * ObservableProperty generator turns IsCurrent into a property that raises change notifications.
 * CanEmail is true only when Email has non-whitespace text.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZaltaNix.Models;

public partial class SearchResultItem : ObservableObject
{
    public string Id { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public SearchResultType Type { get; init; }
    public string? Subtitle { get; init; }
    public string? Detail { get; init; }
    public string? ThumbnailUrl { get; init; }
    public string? BadgeText { get; init; }

    // Contact-specific properties
    public string? Email { get; init; }
    public bool CanEmail => !string.IsNullOrWhiteSpace(Email);

    // Event-specific properties
    public int? EventId { get; init; }

    [ObservableProperty]
    private bool _isCurrent;
}
