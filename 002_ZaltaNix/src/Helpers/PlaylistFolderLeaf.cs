namespace ZaltaNix.Helpers;

/// <summary>
/// A locally stored playlist together with its name and its presentation ids.
/// </summary>
public sealed record PlaylistFolderLeaf(
    int LocalId,
    int? ServerId,
    string Uuid,
    string Name,
    bool IsPersonal,
    IReadOnlyList<int> PresentationIds)
{
    /// <summary>The leaf's tree folder id; null when neither its server id nor its local id is usable.</summary>
    public int? FolderId => PlaylistFolderIdentity.ChildFolderId(ServerId, LocalId);
}

/// <summary>
/// The Playlists folder, read once so the tree and its menu agree about it.
/// </summary>
///
/// <param name="Flag">The playlists flag is on.</param>
/// <param name="Synced">At least one playlist has synced.</param>
/// <param name="HasPersonal">A personal playlist place exists on this computer.</param>
/// <param name="Leaves">Every locally stored playlist. Order is irrelevant.</param>
public sealed record PlaylistLibrary(
    bool Flag,
    bool Synced,
    bool HasPersonal,
    IReadOnlyList<PlaylistFolderLeaf> Leaves)
{
    /// <summary>No playlist, no permission: the tree shows nothing either way.</summary>
    public static PlaylistLibrary Empty { get; } = new(false, false, false, Array.Empty<PlaylistFolderLeaf>());

    /// <summary>
    /// The Playlists folder is shown when the flag is on and a playlist has synced, a
    /// personal place exists, or <paramref name="viewingPlaylist"/> says a playlist is
    /// being viewed.
    /// </summary>
    public bool ShowInTree(bool viewingPlaylist) => Flag && (Synced || HasPersonal || viewingPlaylist);

    /// <summary>The leaf for a stored playlist row, or null.</summary>
    public PlaylistFolderLeaf? FindByLocalId(int localId)
    {
        // A linear scan keeps the first leaf whose local id matches; duplicates after it are never
        // returned.
        foreach (PlaylistFolderLeaf leaf in Leaves)
        {
            if (leaf.LocalId == localId)
            {
                return leaf;
            }
        }

        return null;
    }

    /// <summary>The leaf whose tree node carries <paramref name="folderId"/>, or null.</summary>
    public PlaylistFolderLeaf? FindByFolderId(int folderId)
    {
        foreach (PlaylistFolderLeaf leaf in Leaves)
        {
            // FolderId is recomputed on each read, and a leaf whose id is null never matches.
            if (leaf.FolderId == folderId)
            {
                return leaf;
            }
        }

        return null;
    }

    /// <summary>
    /// Whether a tree node for <paramref name="folderId"/> may be selected, and the leaf
    /// behind it when there is one.
    ///
    /// <para>
    /// Nothing may be selected while the flag is off. The Playlists root may be selected
    /// and has no leaf; a playlist folder may be selected only when a leaf carries its id.
    /// </para>
    /// </summary>
    public bool TrySelect(int folderId, out PlaylistFolderLeaf? leaf)
    {
        leaf = null;

        // With the flag off even the root is refused, and the out leaf stays null.
        if (!Flag)
        {
            return false;
        }

        // The root is selectable with a null leaf, so callers must not treat a true result as
        // having a leaf.
        if (folderId == PlaylistFolderIdentity.PlaylistsFolderId)
        {
            return true;
        }

        // A folder id that no stored leaf carries is refused.
        leaf = FindByFolderId(folderId);
        return leaf is not null;
    }
}
