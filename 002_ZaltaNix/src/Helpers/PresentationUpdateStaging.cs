using System.IO;

namespace ZaltaNix.Helpers;

/// <summary>
/// Download-then-swap layout for presentation pack updates.
/// Never deletes the installed directory before staging succeeds.
/// </summary>
public static class PresentationUpdateStaging
{
    /// <summary>Child folder name under app local data.</summary>
    public const string FolderName = "presentation-updates";

    /// <summary>Folder name for promoted live pack trees.</summary>
    public const string LiveFolderName = "presentations";

    /// <summary>Rename suffix used while swapping staging into the live slot.</summary>
    public const string PromotingSuffix = ".promoting";

    /// <summary>Rename suffix for the previous live tree during swap.</summary>
    public const string OldSuffix = ".old";

    /// <summary>Safe path segment for catalog code or numeric id fallback.</summary>
    public static string PackKey(string? code, int presentationId)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            // An id fallback keeps codeless packs in their own folder. A supplied code is used
            // as a single folder name, with separator and invalid characters replaced.
            return presentationId.ToString();
        }

        string key = code;
        foreach (char invalid in Path.GetInvalidFileNameChars())
        {
            key = key.Replace(invalid, '_');
        }

        key = key.Replace(Path.DirectorySeparatorChar, '_').Replace(Path.AltDirectorySeparatorChar, '_');
        if (key.Trim('.').Length == 0)
        {
            return presentationId.ToString();
        }

        return key;
    }

    /// <summary>Root directory that holds all staging trees.</summary>
    public static string StagingRoot(string? localFolder = null)
        => Path.Combine(localFolder ?? ZaltaNixPaths.LocalFolder, FolderName);

    /// <summary>Root directory that holds promoted live pack trees.</summary>
    public static string LiveRoot(string? localFolder = null)
        => Path.Combine(localFolder ?? ZaltaNixPaths.LocalFolder, LiveFolderName);

    /// <summary>Staging directory for one presentation pack.</summary>
    public static string DirectoryFor(string code, string? localFolder = null)
        => Path.Combine(StagingRoot(localFolder), code);

    /// <summary>Promoted live directory for an installed presentation pack.</summary>
    public static string LiveDirectory(string code, string? localFolder = null)
        => Path.Combine(LiveRoot(localFolder), code);

    /// <summary>File path inside a pack directory.</summary>
    public static string FilePath(string code, string relativePath, string? localFolder = null)
        => Path.Combine(DirectoryFor(code, localFolder), relativePath);

    /// <summary>True when every listed relative path exists on disk under staging.</summary>
    public static bool HasCompleteStaging(
        string code,
        IReadOnlyList<string> relativePaths,
        string? localFolder = null)
    {
        // An empty manifest is never treated as complete staging.
        if (relativePaths.Count == 0)
        {
            return false;
        }

        foreach (string relativePath in relativePaths)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return false;
            }

            string stagedFile = FilePath(code, relativePath, localFolder);
            // A relative path with ".." that escapes the pack's staging folder makes staging
            // incomplete.
            if (!IsInside(DirectoryFor(code, localFolder), stagedFile) || !File.Exists(stagedFile))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Removes one pack staging tree (or partial folder).</summary>
    public static void RemoveStaging(string code, string? localFolder = null)
    {
        DeleteIfExists(DirectoryFor(code, localFolder));
        // Clears leftovers from an interrupted promote: the merged ".promoting" tree and the
        // ".old" backup.
        DeleteIfExists(Path.Combine(StagingRoot(localFolder), code + PromotingSuffix));
        DeleteIfExists(LiveDirectory(code, localFolder) + OldSuffix);
    }

    /// <summary>Removes every staging tree under the updates root.</summary>
    public static void RemoveAllStaging(string? localFolder = null)
    {
        DeleteIfExists(StagingRoot(localFolder));
    }

    /// <summary>Drops staging trees that are not in the allowed pack code set.</summary>
    public static void RemoveUninstalledStaging(IReadOnlySet<string> installedCodes, string? localFolder = null)
    {
        // A "code.promoting" folder is kept while its code is installed.
        RemoveDirectoryChildren(StagingRoot(localFolder), installedCodes, PromotingSuffix);
    }

    /// <summary>Drops promoted live trees that are not in the allowed pack code set.</summary>
    public static void RemoveUninstalledLiveTrees(IReadOnlySet<string> installedCodes, string? localFolder = null)
    {
        RemoveDirectoryChildren(LiveRoot(localFolder), installedCodes, null);
    }

    /// <summary>True when free space on staging volume exceeds <paramref name="neededBytes"/>.</summary>
    public static bool HasRoom(long neededBytes, string? localFolder = null, Func<string, long?>? availableBytes = null)
    {
        if (neededBytes <= 0)
        {
            // When free space cannot be read, this reports room, so the download proceeds and may
            // fail later.
            return true;
        }

        string root = localFolder ?? ZaltaNixPaths.LocalFolder;
        long? available = availableBytes is not null ? availableBytes(root) : TryGetAvailableBytes(root);
        if (available is null)
        {
            return true;
        }
        // Requires strictly more than needed: equal free space returns false.
        return available.Value > neededBytes;
    }

    /// <summary>Available bytes for the drive hosting staging, or null when not mounted/readable.</summary>
    public static long? TryGetAvailableBytes(string path)
    {
        try
        {
            string? root = Path.GetPathRoot(Path.GetFullPath(path));
            if (string.IsNullOrEmpty(root))
            {
                return null;
            }
            DriveInfo drive = new(root);
            if (!drive.IsReady)
            {
                return null;
            }
            return drive.AvailableFreeSpace;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Swaps a completed staging tree into the live location, preserving untouched
    /// files from the previous install when staging is partial (delta sync).
    /// Old live tree is kept until the new tree is in place — never a hole.
    /// </summary>
    public static void Promote(
        string code,
        string liveDirectory,
        IReadOnlyList<string> relativePaths,
        string? localFolder = null)
    {
        string promoting = Path.Combine(StagingRoot(localFolder), code + PromotingSuffix);
        // Removes any merged tree left by an earlier interrupted promote before rebuilding it.
        DeleteIfExists(promoting);

        // On first install there is nothing to preserve, so staging moves straight into place, or
        // an empty folder is made if no staging exists.
        if (!Directory.Exists(liveDirectory))
        {
            string staging = DirectoryFor(code, localFolder);
            string? parent = Path.GetDirectoryName(liveDirectory);
            if (!string.IsNullOrEmpty(parent))
            {
                Directory.CreateDirectory(parent);
            }

            if (Directory.Exists(staging))
            {
                Directory.Move(staging, liveDirectory);
            }
            else
            {
                Directory.CreateDirectory(liveDirectory);
            }
            RemoveStaging(code, localFolder);
            return;
        }

        // An empty manifest means copy every old file, nothing excluded.
        HashSet<string>? incoming = relativePaths.Count == 0
            ? null
            : new HashSet<string>(relativePaths, StringComparer.OrdinalIgnoreCase);

        // Build merged tree beside the live one; only swap once it is fully written.
        CopyDirectory(liveDirectory, promoting, incoming);

        foreach (string relativePath in relativePaths)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                continue;
            }

            string source = FilePath(code, relativePath, localFolder);
            // Missing staged files are skipped, and the old copy was excluded, so a manifest file
            // missing from staging is absent from the new tree.
            if (!IsInside(DirectoryFor(code, localFolder), source) || !File.Exists(source))
            {
                continue;
            }

            string target = Path.Combine(promoting, relativePath);
            if (!IsInside(promoting, target))
            {
                continue;
            }
            string? targetParent = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(targetParent))
            {
                Directory.CreateDirectory(targetParent);
            }

            if (File.Exists(target))
            {
                // File.Move does not overwrite here, so any existing target is deleted first.
                File.Delete(target);
            }

            File.Move(source, target);
        }

        string? swapParent = Path.GetDirectoryName(liveDirectory);
        if (!string.IsNullOrEmpty(swapParent))
        {
            Directory.CreateDirectory(swapParent);
        }

        if (Directory.Exists(liveDirectory))
        {
            string backup = liveDirectory + OldSuffix;
            DeleteIfExists(backup);
            // Live is renamed aside rather than deleted, so a failed move can restore it.
            Directory.Move(liveDirectory, backup);

            try
            {
                Directory.Move(promoting, liveDirectory);
            }
            catch
            {
                // Roll back so the player never loses the last good pack on a failed swap.
                if (Directory.Exists(backup) && !Directory.Exists(liveDirectory))
                {
                    Directory.Move(backup, liveDirectory);
                }

                throw;
            }

            // The backup is dropped only after the new tree is live.
            DeleteIfExists(backup);
        }
        else
        {
            Directory.Move(promoting, liveDirectory);
        }

        RemoveStaging(code, localFolder);
    }

    private static void RemoveDirectoryChildren(string root, IReadOnlySet<string> keepingCodes, string? promotingSuffix)
    {
        if (!Directory.Exists(root))
        {
            return;
        }

        foreach (string entry in Directory.GetFileSystemEntries(root))
        {
            string name = Path.GetFileName(entry);
            // Strips ".promoting" so "abc.promoting" is judged by the code "abc".
            string code = promotingSuffix is not null && name.EndsWith(promotingSuffix, StringComparison.OrdinalIgnoreCase)
                ? name[..^promotingSuffix.Length]
                : name;
            if (!keepingCodes.Contains(code))
            {
                DeleteIfExists(entry);
            }
        }
    }

    private static void CopyDirectory(string source, string destination, IReadOnlySet<string>? skipRelative)
    {
        Directory.CreateDirectory(destination);
        foreach (string filePath in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(source, filePath);
            if (skipRelative is not null && skipRelative.Contains(relative))
            {
                continue;
            }

            string target = Path.Combine(destination, relative);
            string? parent = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(parent))
            {
                Directory.CreateDirectory(parent);
            }

            File.Copy(filePath, target, overwrite: true);
        }
    }

    private static bool IsInside(string baseDirectory, string candidate)
    {
        // A trailing separator stops "packs/abc2" from counting as inside "packs/abc".
        string root = Path.GetFullPath(baseDirectory)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(candidate);
        return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    private static void DeleteIfExists(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // Best-effort cleanup.
        }
    }
}
