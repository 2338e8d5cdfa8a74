/*
 * Decides whether content counts as new and orders presentation queries: new items first, then
 * featured ones, then by Slug ascending.
 */
using ZaltaNix.Data.Entities;
using System.Linq;

namespace ZaltaNix.Helpers;

public static class ContentLibraryOrdering
{
    /// <summary>
    /// The comparison is strict, so an expiry equal to utcNow no longer counts as new.
    /// </summary>
    public static bool IsNew(DateTime? markedAsNewUntil, DateTime utcNow) =>
        markedAsNewUntil is { } until && until > utcNow;

    /// <summary>
    /// New first, then featured, then A–Z by slug.
    /// </summary>
    public static IOrderedQueryable<PresentationEntity> OrderByName(
        IQueryable<PresentationEntity> query,
        DateTime utcNow) =>
        query.OrderByDescending(p => p.MarkedAsNewUntil.HasValue && p.MarkedAsNewUntil > utcNow)
            .ThenByDescending(p => p.IsFeatured)
            .ThenBy(p => p.Slug);
}
