namespace ZaltaNix.Helpers;

/// <summary>
/// Index calculations for reordering and inserting rows in the Playlists tree.
/// </summary>
public static class PlaylistFolderEditing
{
    /// <summary>
    /// The index an observable-collection Move takes when the item is at
    /// <paramref name="oldIndex"/> and is dropped at <paramref name="destination"/>.
    ///
    /// <para>
    /// <c>Move(old, new)</c> removes the item before inserting it, so when the item moves
    /// down the list everything after it has already shifted up one slot and the
    /// destination is corrected by one.
    /// </para>
    /// </summary>
    public static int DestinationIndex(int oldIndex, int destination)
    {
        // Moving down shifts the target up one slot after removal, e.g. old 2 dropped at 5 gives
        // 4; moving up or in place keeps the destination unchanged.
        return destination <= oldIndex ? destination : destination - 1;
    }

    /// <summary>
    /// The insertion point for a folder dragged onto position <paramref name="itemIndex"/>:
    /// the lower half of a row means "after that row", the upper half "before it".
    /// Clamped to <c>[0, count]</c> so the result is always a valid index for Insert.
    /// </summary>
    public static int InsertionIndex(int itemIndex, double offsetY, double itemHeight, int count)
    {
        int insert = itemIndex;

        // A zero or negative height is treated as the upper half, so the drop lands before the row
        // instead of dividing by a meaningless size.
        if (itemHeight > 0 && offsetY > itemHeight / 2.0)
        {
            // E.g. height 40, offset 25 lies past the midpoint 20, so the folder goes after the
            // row.
            insert++;
        }

        // Clamping covers an index of -1 from a drop outside any row, and an index past the end,
        // so Insert never throws.
        if (insert < 0)
        {
            return 0;
        }

        if (insert > count)
        {
            return count;
        }

        return insert;
    }
}
