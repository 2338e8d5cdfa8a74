using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZaltaNix.Helpers;

/// <summary>
/// Clears and repopulates a <see cref="ObservableCollection{T}"/> while a caller-supplied
/// delegate suppresses its collection-changed handler, so a bulk refresh can leave the
/// bound collection stable (a single <c>OnPropertyChanged</c>-style notification by the
/// caller) instead of clearing and re-adding item by item under every UI handler.
/// </summary>
public static class ObservableCollectionReplace
{
    /// <summary>
    /// Replaces <paramref name="target"/>'s contents with <paramref name="items"/>, invoking
    /// <paramref name="setSuppress"/> with <c>true</c> before and <c>false</c> after so the
    /// caller's collection-changed handler stays detached for the duration. Returns the first
    /// item matching <paramref name="selectedId"/> (if any) so the caller can restore its
    /// selection and re-raise its own selection-changed notification explicitly once the
    /// handler is back up; returns <c>null</c> when no match was found.
    /// </summary>
    public static T? Replace<T, TId>(
        ObservableCollection<T> target,
        IEnumerable<T> items,
        Func<T, TId> idSelector,
        TId? selectedId,
        Action<bool> setSuppress)
        where TId : struct, IEquatable<TId>
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(idSelector);
        ArgumentNullException.ThrowIfNull(setSuppress);

        // Suppression is turned off in finally, so the handler is restored even if enumeration or
        // Add throws.
        setSuppress(true);
        try
        {
            target.Clear();
            T? restoredSelection = default;
            foreach (var item in items)
            {
                target.Add(item);
                // Keeps the first match only, so duplicate ids restore the earliest item; a null
                // selectedId skips matching.
                if (selectedId is { } id && restoredSelection is null && idSelector(item).Equals(id))
                    restoredSelection = item;
            }
            return restoredSelection;
        }
        finally
        {
            setSuppress(false);
        }
    }

    /// <inheritdoc cref="Replace{T, TId}"/>
    public static void Replace<T>(
        ObservableCollection<T> target,
        IEnumerable<T> items,
        Action<bool> setSuppress)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(setSuppress);

        setSuppress(true);
        try
        {
            target.Clear();
            foreach (var item in items)
                target.Add(item);
        }
        finally
        {
            setSuppress(false);
        }
    }
}
