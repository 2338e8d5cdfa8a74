using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
/// Which update strip (if any) the library tile should show.
/// Precedence: downloading → waiting → recently updated.
/// </summary>
public enum PresentationThumbnailUpdateStripKind
{
    /// <summary>No update strip.</summary>
    None = 0,

    /// <summary>Manual or auto update download in progress (spinner).</summary>
    Downloading,

    /// <summary>Newer remote pack queued; waits until the player unlocks (key icon).</summary>
    Waiting,

    /// <summary>Locally installed update still inside the recently-updated window (“N”).</summary>
    RecentlyUpdated
}

/// <summary>
/// Pure classification + entity transitions for auto/manual update strips.
/// </summary>
public static class PresentationThumbnailUpdateStrip
{
    /// <summary>
    /// Picks at most one strip kind from known state.
    /// </summary>
    public static PresentationThumbnailUpdateStripKind Current(
        bool isDownloadingUpdate,
        bool isPendingUpdate,
        bool isRecentlyUpdated)
    {
        // Downloading wins over a pending update, and both win over the recently-updated badge.
        if (isDownloadingUpdate)
        {
            return PresentationThumbnailUpdateStripKind.Downloading;
        }

        if (isPendingUpdate)
        {
            return PresentationThumbnailUpdateStripKind.Waiting;
        }

        if (isRecentlyUpdated)
        {
            return PresentationThumbnailUpdateStripKind.RecentlyUpdated;
        }

        return PresentationThumbnailUpdateStripKind.None;
    }

    /// <summary>Local row matches newly promoted remote pack and is marked recently updated.</summary>
    public static void MarkPromotedUpdate(PresentationEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        // Copying the remote hash makes HasUpdateAvailable false until the server advertises a new
        // hash.
        entity.FilesHash = entity.RemoteFilesHash;
        entity.RecentlyUpdated = true;
        entity.Installed = true;
        // The enum name is stored so PresentationStatusHelper.Parse reads it back.
        entity.Status = nameof(PresentationStatus.Installed);
    }

    /// <summary>First successful pack download — installed but not flagged as an update.</summary>
    public static void MarkFirstInstall(PresentationEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        entity.Installed = true;
        entity.Status = nameof(PresentationStatus.Installed);
        entity.FilesHash = entity.RemoteFilesHash;
        // A first install stays unflagged so the tile shows no "N" strip.
        entity.RecentlyUpdated = false;
    }
}
