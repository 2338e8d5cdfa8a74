/*
 * Builds the content library's folder tree as view-model nodes and keeps its selection and
 * expansion flags in step. Build puts Home and All first, then the optional special roots the
 * flags allow, then the real folders, linked by ParentId and sorted among siblings. It ends by
 * calling ApplySelection. CollectExpandedIds gives a set that can be passed back to Build as
 * expandedIds, so a rebuilt tree keeps its open nodes. FolderTreeIds reads the nested-set Lft/Rgt
 * bounds, while PathToRoot follows ParentId links.
 */
using ZaltaNix.Data.Entities;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Helpers;

public static class ContentFolderTreeBuilder
{
    public const int MaxVisualIndentDepth = 2;

    public sealed record SpecialFolderVisibility(bool ShowNew, bool ShowFavorites, bool ShowMyContent, bool ShowPlaylists = false);

    public static List<ContentFolderTreeNode> Build(
        IReadOnlyList<FolderEntity> allFolders,
        SpecialFolderVisibility specials,
        int? selectedId,
        IReadOnlySet<int>? expandedIds = null,
        IReadOnlyList<PlaylistFolderLeaf>? playlistLeaves = null)
    {
        // Home and All are always present. The optional roots follow in a fixed order: Playlists,
        // New, Favorites, My Content.
        var roots = new List<ContentFolderTreeNode>
        {
            Special(ContentSpecialFolders.Home, "FolderTreeHome", Wpf.Ui.Controls.SymbolRegular.Home24),
            Special(ContentSpecialFolders.All, "FolderTreeAll", Wpf.Ui.Controls.SymbolRegular.Grid24),
        };

        if (specials.ShowPlaylists)
            roots.Add(PlaylistsRoot(playlistLeaves, expandedIds));
        if (specials.ShowNew)
            roots.Add(Special(ContentSpecialFolders.New, "FolderTreeNew", Wpf.Ui.Controls.SymbolRegular.Sparkle24));
        if (specials.ShowFavorites)
            roots.Add(Special(ContentSpecialFolders.Favorites, "FolderTreeFavorites", Wpf.Ui.Controls.SymbolRegular.Heart24));
        if (specials.ShowMyContent)
            roots.Add(Special(ContentSpecialFolders.MyContent, "FolderTreeMyContent", Wpf.Ui.Controls.SymbolRegular.DocumentGlobe24));

        var byParent = new Dictionary<int, List<FolderEntity>>();
        var topLevel = new List<FolderEntity>();

        foreach (var folder in allFolders)
        {
            // A ParentId of null or 0 both mean top level. A folder whose ParentId matches no
            // folder in allFolders is filed under that id but is never reached from a top-level
            // folder, so it is left out of the tree.
            if (folder.ParentId is null or 0)
            {
                topLevel.Add(folder);
            }
            else
            {
                var pid = folder.ParentId.Value;
                if (!byParent.TryGetValue(pid, out var list))
                {
                    list = [];
                    byParent[pid] = list;
                }

                list.Add(folder);
            }
        }

        // User-owned trees first (by Lft), then global trees (by Lft).
        SortSiblings(topLevel);
        foreach (var list in byParent.Values)
            SortSiblings(list);

        foreach (var root in topLevel)
            roots.Add(BuildReal(root, byParent, depth: 0, expandedIds));

        ApplySelection(roots, selectedId);
        return roots;
    }

    public static void ApplySelection(IEnumerable<ContentFolderTreeNode> roots, int? selectedId)
    {
        // Every node is cleared first, so an old selection does not survive when selectedId is
        // null or matches nothing.
        foreach (var node in Walk(roots))
        {
            node.IsSelected = false;
            node.IsOnSelectedPath = false;
        }

        if (selectedId is { } id)
            MarkSelectedPath(roots, id);
    }

    /// <summary>
    /// This depth-first search stops at the first match, so with duplicate ids the earlier node
    /// wins. In a tree from Build, a playlist leaf that shares a real folder's id is selected
    /// instead of the folder, because the Playlists root comes first. Only ancestors get
    /// IsOnSelectedPath; the match itself gets IsSelected alone.
    /// </summary>
    private static bool MarkSelectedPath(IEnumerable<ContentFolderTreeNode> nodes, int selectedId)
    {
        foreach (var node in nodes)
        {
            if (node.Id == selectedId)
            {
                node.IsSelected = true;
                return true;
            }

            if (MarkSelectedPath(node.Children, selectedId))
            {
                node.IsOnSelectedPath = true;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Expands every ancestor of the target. The target itself opens only if it has children, and
    /// the found/not-found result is dropped.
    /// </summary>
    public static void ExpandPathTo(IEnumerable<ContentFolderTreeNode> roots, int targetId) =>
        ExpandPathCore(roots, targetId);

    /// <summary>
    /// This is a lazy pre-order walk: each node is yielded before its descendants, and children are
    /// visited whether or not the node is expanded.
    /// </summary>
    public static IEnumerable<ContentFolderTreeNode> Walk(IEnumerable<ContentFolderTreeNode> roots)
    {
        foreach (var node in roots)
        {
            yield return node;
            foreach (var child in Walk(node.Children))
                yield return child;
        }
    }

    /// <summary>
    /// Special roots are included, so the Playlists root's negative id is kept when that root is
    /// open.
    /// </summary>
    public static HashSet<int> CollectExpandedIds(IEnumerable<ContentFolderTreeNode> roots)
    {
        var ids = new HashSet<int>();
        foreach (var node in Walk(roots))
        {
            if (node.IsExpanded)
                ids.Add(node.Id);
        }

        return ids;
    }

    /// <summary>
    /// The folder and its descendants are the folders whose Lft/Rgt interval lies inside the
    /// folder's own. For Lft 2 and Rgt 7, folders at 3–4 and 5–6 qualify along with the folder
    /// itself, giving three ids. If none match, the folder's own id is still returned.
    /// </summary>
    public static List<int> FolderTreeIds(FolderEntity folder, IReadOnlyList<FolderEntity> allFolders)
    {
        var ids = allFolders
            .Where(f => f.Lft >= folder.Lft && f.Rgt <= folder.Rgt)
            .Select(f => f.Id)
            .ToList();
        return ids.Count > 0 ? ids : [folder.Id];
    }

    public static List<FolderEntity> PathToRoot(
        FolderEntity folder,
        IReadOnlyList<FolderEntity> allFolders)
    {
        // ToDictionary throws if allFolders holds two folders with the same Id.
        var byId = allFolders.ToDictionary(f => f.Id);
        var path = new List<FolderEntity>();
        var current = folder;
        var guard = 0;

        // The 64-step cap ends the walk on a ParentId cycle, so the path holds at most 64 folders.
        // The walk also stops at a null ParentId or at a parent missing from allFolders, which
        // includes ParentId 0.
        while (guard++ < 64)
        {
            path.Add(current);
            if (current.ParentId is null || !byId.TryGetValue(current.ParentId.Value, out var parent))
                break;
            current = parent;
        }

        // Entries were collected from the folder upward, so reversing puts the top-most ancestor
        // first and the given folder last.
        path.Reverse();
        return path;
    }

    private static void SortSiblings(List<FolderEntity> siblings) =>
        siblings.Sort(
            (a, b) =>
            {
                // The arguments are swapped to give a descending UserId order, with null read as
                // 0, so a folder with UserId 7 sorts before one with none. Ties fall to ascending
                // Lft, then to the name ignoring case.
                var user = b.UserId.GetValueOrDefault().CompareTo(a.UserId.GetValueOrDefault());
                if (user != 0)
                    return user;
                var lft = a.Lft.CompareTo(b.Lft);
                return lft != 0 ? lft : string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            });

    private static ContentFolderTreeNode Special(int id, string automationId, Wpf.Ui.Controls.SymbolRegular icon) =>
        new()
        {
            Id = id,
            Name = ContentSpecialFolders.DisplayName(id),
            IsSpecial = true,
            Depth = 0,
            AutomationId = automationId,
            Icon = icon,
        };

    private static ContentFolderTreeNode PlaylistsRoot(
        IReadOnlyList<PlaylistFolderLeaf>? leaves,
        IReadOnlySet<int>? expandedIds)
    {
        var root = new ContentFolderTreeNode
        {
            Id = ContentSpecialFolders.Playlists,
            Name = ContentSpecialFolders.PlaylistsName,
            IsSpecial = true,
            Depth = 0,
            AutomationId = "FolderTreePlaylists",
            Icon = Wpf.Ui.Controls.SymbolRegular.TextBulletListLtr24,
            IsExpanded = expandedIds?.Contains(ContentSpecialFolders.Playlists) ?? false,
        };

        foreach (var leaf in SortLeaves(leaves))
        {
            // Leaves without a FolderId are skipped, since the node's Id comes from it.
            if (leaf.FolderId is not { } folderId)
                continue;

            root.Children.Add(new ContentFolderTreeNode
            {
                Id = folderId,
                Name = PlaylistFolderIdentity.DisplayName(leaf.Name),
                IsSpecial = false,
                Depth = 1,
                AutomationId = $"FolderTreePlaylist_{leaf.LocalId}",
                Icon = leaf.IsPersonal
                    ? Wpf.Ui.Controls.SymbolRegular.TextBulletListLtr24
                    : Wpf.Ui.Controls.SymbolRegular.People24,
                PlaylistLocalId = leaf.LocalId,
            });
        }

        return root;
    }

    private static List<PlaylistFolderLeaf> SortLeaves(IReadOnlyList<PlaylistFolderLeaf>? leaves)
    {
        if (leaves is null || leaves.Count == 0)
            return [];

        var sorted = new List<PlaylistFolderLeaf>(leaves.Count);
        foreach (var leaf in leaves)
            sorted.Add(leaf);

        sorted.Sort(
            (a, b) =>
            {
                var name = LocalizedStandardComparer.Instance.Compare(
                    PlaylistFolderIdentity.DisplayName(a.Name),
                    PlaylistFolderIdentity.DisplayName(b.Name));
                // Display names compare through LocalizedStandardComparer. Equal names fall back
                // to LocalId, so they still get a fixed order.
                return name != 0 ? name : a.LocalId.CompareTo(b.LocalId);
            });
        return sorted;
    }

    private static ContentFolderTreeNode BuildReal(
        FolderEntity folder,
        IReadOnlyDictionary<int, List<FolderEntity>> byParent,
        int depth,
        IReadOnlySet<int>? expandedIds)
    {
        var node = new ContentFolderTreeNode
        {
            Id = folder.Id,
            Name = folder.Name,
            IsSpecial = false,
            Depth = depth,
            AutomationId = $"FolderTreeItem_{folder.Id}",
            Icon = Wpf.Ui.Controls.SymbolRegular.Folder24,
            Folder = folder,
            IsExpanded = expandedIds?.Contains(folder.Id) ?? false,
        };

        // Depth grows by one per level with no cap, so it can exceed MaxVisualIndentDepth.
        if (byParent.TryGetValue(folder.Id, out var children))
        {
            foreach (var child in children)
                node.Children.Add(BuildReal(child, byParent, depth + 1, expandedIds));
        }

        return node;
    }

    private static bool ExpandPathCore(IEnumerable<ContentFolderTreeNode> nodes, int targetId)
    {
        foreach (var node in nodes)
        {
            if (node.Id == targetId)
            {
                if (node.HasChildren)
                    node.IsExpanded = true;
                return true;
            }

            if (ExpandPathCore(node.Children, targetId))
            {
                // Every ancestor is expanded as the recursion unwinds, from the target's parent up
                // to its root.
                node.IsExpanded = true;
                return true;
            }
        }

        return false;
    }
}
