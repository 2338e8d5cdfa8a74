using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
/// Applies an <see cref="EmailListOrdering"/> to a Lists query without materializing
/// it. Each mode ends in an <c>Id</c> tie-break so a refetch with refreshed data
/// produces an identical page order.
/// </summary>
public static class EmailListOrderingHelper
{
    /// <summary>Composes the ordering onto <paramref name="query"/> as LINQ over IQueryable.</summary>
    public static IQueryable<EmailListEntity> Apply(IQueryable<EmailListEntity> query, EmailListOrdering ordering)
        => ordering switch
        {
            EmailListOrdering.NameAscending => query.OrderBy(l => l.Name).ThenBy(l => l.Id),
            EmailListOrdering.UpdatedAtDescending => query.OrderByDescending(l => l.UpdatedAt).ThenByDescending(l => l.Id),
            _ => query.OrderBy(l => l.Id),
        };
}
