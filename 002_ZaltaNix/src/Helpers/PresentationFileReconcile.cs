using System.IO;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

/// <summary>
/// Brings a stored file row up to date with the server's copy without losing its install state:
/// a file that is on disk and unchanged stays installed, while one whose content changed or that
/// is gone from disk goes back to the queue.
/// </summary>
public static class PresentationFileReconcile
{
    /// <param name="effectiveCode">The file's presentation code; null keeps the stored code.</param>
    /// <param name="localPath">Where the row's file lives on disk, read after the update.</param>
    public static void ApplyRemoteUpdate(
        PresentationFileEntity local,
        PresentationFileResponse remote,
        string? effectiveCode,
        Func<PresentationFileEntity, string> localPath)
    {
        // The hash the local copy was installed from; rows from before LocalHash was kept only
        // have the previous remote hash.
        var installedHash = local.LocalHash ?? local.RemoteHash;

        if (effectiveCode is not null)
            local.PresentationCode = effectiveCode;
        local.Path = remote.Path;
        local.Url = remote.Url;
        local.Size = remote.Size;
        local.MimeType = remote.MimeType;
        local.RemoteHash = remote.EffectiveHash;

        if (!local.Installed)
            return;

        // A remote file without a hash cannot be told apart from the installed one.
        var changed = remote.EffectiveHash is { } hash && hash != installedHash;
        if (!changed && File.Exists(localPath(local)))
        {
            local.Status = "Installed";
            return;
        }

        local.Installed = false;
        local.Status = "Queued";
    }
}
