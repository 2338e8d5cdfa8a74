/*
 * Chooses a query kind: a folder with a label gives FolderTree, a folder alone gives FolderOnly,
 * and no folder gives SpecialFolder whatever hasLabel is.
 */
namespace ZaltaNix.Helpers;

public static class ContentLibraryScope
{
    public static QueryKind Resolve(int? folderId, bool hasLabel)
    {
        if (folderId is { } && hasLabel)
            return QueryKind.FolderTree;
        if (folderId is not null)
            return QueryKind.FolderOnly;
        return QueryKind.SpecialFolder;
    }

    public enum QueryKind
    {
        SpecialFolder,
        FolderOnly,
        FolderTree,
    }
}
