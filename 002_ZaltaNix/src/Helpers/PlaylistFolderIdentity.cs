namespace ZaltaNix.Helpers;

/// <summary>
/// Stable, collision-free folder ids for playlists in the Playlists tree.
///
/// <para>
/// A synced playlist's folder id is derived from its server id, an unsynced one's from its
/// local row id, each below its own negative basis, so the two ranges stay apart and both
/// stay below the Playlists root and every real folder id.
/// </para>
/// </summary>
public static class PlaylistFolderIdentity
{
    /// <summary>The root the Playlists folder hangs off.</summary>
    public const int PlaylistsFolderId = -8;

    /// <summary>
    /// Where synced playlist folders start: -1000000 - ServerId, clear of the
    /// Playlists folder (-8).
    /// </summary>
    public const int ChildIdBase = -1000000;

    /// <summary>
    /// Where unsynced playlist folders start: a separate negative range, below
    /// every synced id, so the two populations cannot collide.
    /// </summary>
    public const int LocalChildIdBase = -2000000000;

    /// <summary>
    /// The name shown for a playlist with no name.
    /// </summary>
    public const string UnnamedName = "Playlist";

    /// <summary>
    /// The limit keeps both results in their own range: server id 1 gives -1000001 and id 899999999
    /// gives -900999999, while local ids give values from -2000000001 down to -2899999999, which
    /// overflow int and so come back null.
    /// </summary>
    private const int IdLimit = 900_000_000;

    /// <summary>
    /// The folder id for a playlist, or null when neither number is usable.
    ///
    /// <para>
    /// A usable server id gives <c>ChildIdBase - serverId</c>; otherwise a usable local id
    /// gives <c>LocalChildIdBase - localId</c>. Null when the result does not fit in an int.
    /// </para>
    /// </summary>
    public static int? ChildFolderId(int? serverId, int localId)
    {
        // A usable server id wins even when a local id exists, so a playlist's folder id changes
        // once it syncs.
        if (serverId is int ord and > 0 and < IdLimit)
        {
            return CheckedSubtract(ChildIdBase, ord);
        }

        if (localId > 0 && localId < IdLimit)
        {
            return CheckedSubtract(LocalChildIdBase, localId);
        }

        // Zero or negative ids on both sides yield no folder, and such a playlist gets no tree
        // node.
        return null;
    }

    /// <summary>True for a playlist folder id, synced or not.</summary>
    public static bool IsChildFolderId(int id) => id < ChildIdBase;

    /// <summary>True for the Playlists root or one of its playlist folders.</summary>
    public static bool IsVirtualFolderId(int id) => id == PlaylistsFolderId || IsChildFolderId(id);

    /// <summary>
    /// The items in the order given by <paramref name="ids"/>. Ids with no matching item are
    /// skipped; when several items share an id, the first one is used.
    /// </summary>
    public static List<T> Ordered<T>(
        IReadOnlyList<T> items,
        IReadOnlyList<int> ids,
        Func<T, int> id)
    {
        // Only the first item per id is kept, so later duplicates cannot replace it.
        var byId = new Dictionary<int, T>(items.Count);

        foreach (T item in items)
        {
            int key = id(item);

            if (!byId.ContainsKey(key))
            {
                byId[key] = item;
            }
        }

        var ordered = new List<T>(ids.Count);

        // Duplicate ids in the order list add the same item more than once.
        foreach (int key in ids)
        {
            if (byId.TryGetValue(key, out T? item))
            {
                ordered.Add(item);
            }
        }

        return ordered;
    }

    /// <summary>A playlist name with the blank case handled, so every caller shows the same.</summary>
    public static string DisplayName(string? name) =>
        string.IsNullOrWhiteSpace(name) ? UnnamedName : name;

    /// <summary>A shared empty presentation id list.</summary>
    public static readonly IReadOnlyList<int> NoPresentationIds = Array.Empty<int>();

    /// <summary>
    /// Checked rather than unchecked: an overflow yields null instead of a wrapped number.
    /// </summary>
    private static int? CheckedSubtract(int basis, int value)
    {
        // Widening to long first makes the subtraction exact, so the range test can see an
        // overflow.
        long id = (long)basis - value;

        return id is >= int.MinValue and <= int.MaxValue ? (int)id : null;
    }
}
