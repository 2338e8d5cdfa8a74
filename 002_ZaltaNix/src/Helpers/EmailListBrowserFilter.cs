using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <param name="Lists">Rows to bind (empty when catalog or search has no matches).</param>
/// <param name="Empty">
/// Hint for which message to show: catalog empty vs search vs non-empty data; not a duplicate of Lists.
/// </param>
public readonly record struct EmailListBrowseResult(
    IReadOnlyList<EmailListEntity> Lists,
    EmailListBrowseEmpty Empty);

/// <summary>Pure list filtering for browse UI and compose type-ahead (no UI types).</summary>
public static class EmailListBrowserFilter
{
    public static EmailListBrowseResult Apply(
        IEnumerable<EmailListEntity> lists,
        string? search,
        EmailListTypeFilter type = EmailListTypeFilter.All)
    {
        // Materialises once so the count and indexing below do not re-enumerate the source.
        var source = lists as IReadOnlyList<EmailListEntity> ?? lists.ToList();
        if (source.Count == 0)
        {
            return new EmailListBrowseResult(EmptyLists, EmailListBrowseEmpty.CatalogEmpty);
        }

        var query = search?.Trim() ?? string.Empty;
        var hasSearch = query.Length > 0;

        var filtered = new List<EmailListEntity>(source.Count);
        var afterTypeFilter = 0;

        for (var i = 0; i < source.Count; i++)
        {
            var list = source[i];
            // "All" hides automatic lists; AutoCreated keeps only automatic ones; any other filter
            // lets every list through.
            var passesType = type == EmailListTypeFilter.All
                ? !list.IsAutomatic
                : type != EmailListTypeFilter.AutoCreated || list.IsAutomatic;
            if (!passesType)
            {
                continue;
            }

            afterTypeFilter++;
            if (!hasSearch || MatchesSearch(list, query))
            {
                filtered.Add(list);
            }
        }

        // TypeEmpty when the type filter removed everything, FilterMiss when only the
        // search did.
        var empty = filtered.Count > 0
            ? EmailListBrowseEmpty.None
            : afterTypeFilter == 0
                ? EmailListBrowseEmpty.TypeEmpty
                : EmailListBrowseEmpty.FilterMiss;

        return new EmailListBrowseResult(filtered, empty);
    }

    /// <summary>
    /// Filters catalog lists for multi-select picker dialogs. Automatic lists are omitted
    /// unless explicitly included; excluded ids are always dropped.
    /// </summary>
    public static List<EmailListEntity> ForPicker(
        IEnumerable<EmailListEntity> lists,
        IReadOnlyCollection<int>? excludeListIds = null,
        int? includeListId = null,
        IReadOnlyCollection<int>? includeListIds = null)
    {
        HashSet<int>? exclude = null;
        if (excludeListIds is { Count: > 0 })
        {
            // A passed-in HashSet is reused as is; the includeListId below is added to the include
            // set, which may be the caller's own set.
            exclude = excludeListIds as HashSet<int> ?? excludeListIds.ToHashSet();
        }

        HashSet<int>? include = null;
        if (includeListIds is { Count: > 0 })
        {
            include = includeListIds as HashSet<int> ?? includeListIds.ToHashSet();
        }

        if (includeListId is { } primaryInclude)
        {
            include ??= [];
            include.Add(primaryInclude);
        }

        var result = lists.TryGetNonEnumeratedCount(out var count) ? new List<EmailListEntity>(count) : [];

        foreach (var list in lists)
        {
            // Automatic lists are kept only when included by id; exclusion is then checked, so
            // exclude beats include.
            if (list.IsAutomatic && (include is null || !include.Contains(list.Id)))
            {
                continue;
            }

            if (exclude?.Contains(list.Id) == true)
            {
                continue;
            }

            result.Add(list);
        }

        return result;
    }

    private static bool MatchesSearch(EmailListEntity list, string query)
    {
        // Current-culture case-insensitive matching; a null description never matches.
        return list.Name.Contains(query, StringComparison.CurrentCultureIgnoreCase)
               || (list.EmailListDescription?.Contains(query, StringComparison.CurrentCultureIgnoreCase) ?? false);
    }

    private static readonly EmailListEntity[] EmptyLists = [];
}
