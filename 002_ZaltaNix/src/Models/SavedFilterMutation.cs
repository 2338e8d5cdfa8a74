/*
 * Result of a saved-filter change. Ok carries the updated filter list and the selected id, Failed
 * carries only an error with an empty list, and Empty has neither.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Models;

public sealed class SavedFilterMutation
{
    public IReadOnlyList<UserContactSearchFilterEntity> Filters { get; init; }
        = Array.Empty<UserContactSearchFilterEntity>();

    public int? SelectedId { get; init; }
    public string? Error { get; init; }

    public static SavedFilterMutation Empty { get; } = new();

    public static SavedFilterMutation Ok(
        IReadOnlyList<UserContactSearchFilterEntity> filters,
        int? selectedId)
        => new() { Filters = filters, SelectedId = selectedId };

    public static SavedFilterMutation Failed(string error)
        => new() { Error = error };
}
