/*
 * Holds one pending special-folder id, label id and folder id in static fields, set before a
 * navigation and read afterwards. Each Take method returns the stored value and resets it to null,
 * so a second read gives null. Clear drops all three at once.
 */
namespace ZaltaNix.Helpers;

/// <summary>
/// Pending content-library selection for the next navigation.
/// </summary>
public static class ContentNavigation
{
    private static int? _pendingSpecialFolderId;
    private static int? _pendingLabelId;
    private static int? _pendingFolderId;

    /// <summary>
    /// Setting a value again before a Take overwrites the earlier one.
    /// </summary>
    public static void SetPendingSpecialFolder(int specialFolderId) =>
        _pendingSpecialFolderId = specialFolderId;

    public static int? TakePendingSpecialFolder()
    {
        var id = _pendingSpecialFolderId;
        _pendingSpecialFolderId = null;
        return id;
    }

    public static void SetPendingLabel(int labelId) =>
        _pendingLabelId = labelId;

    public static int? TakePendingLabel()
    {
        var id = _pendingLabelId;
        _pendingLabelId = null;
        return id;
    }

    public static void SetPendingFolder(int folderId) =>
        _pendingFolderId = folderId;

    public static int? TakePendingFolder()
    {
        var id = _pendingFolderId;
        _pendingFolderId = null;
        return id;
    }

    public static void Clear()
    {
        _pendingSpecialFolderId = null;
        _pendingLabelId = null;
        _pendingFolderId = null;
    }
}
