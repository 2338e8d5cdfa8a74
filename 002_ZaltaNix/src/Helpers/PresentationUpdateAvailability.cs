using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
/// Compares an installed row to the remote catalog entry.
/// Pure — no UI, no I/O.
/// </summary>
public static class PresentationUpdateAvailability
{
    /// <summary>
    /// True when the fileserver advertised a newer pack than what the device last
    /// confirmed (<see cref="PresentationEntity.RemoteFilesHash"/> vs <see cref="PresentationEntity.FilesHash"/>).
    /// </summary>
    public static bool HasUpdateAvailable(PresentationEntity? presentation)
    {
        if (presentation is null)
        {
            return false;
        }

        // Entries without a content pack never report an update.
        if (!UrlPresentation.HasContentPack(presentation))
        {
            return false;
        }

        // Only installed packs compare hashes, and an empty remote hash means the server
        // advertised nothing new.
        return presentation.Installed &&
               !string.IsNullOrEmpty(presentation.RemoteFilesHash) &&
               presentation.RemoteFilesHash != presentation.FilesHash;
    }
}
