using System.IO;

namespace ZaltaNix.Helpers;

/// <summary>
/// Resolves SQLite paths against the disk copy under
/// <c>presentations/&lt;code&gt;/…</c>.
/// </summary>
public static class PresentationSqlitePathResolver
{
    /// <summary>
    /// Returns the absolute path to the database file, or <c>null</c> when missing/unsafe.
    /// Tries the normalized relative path first, then falls back to a filename match
    /// anywhere under the presentation folder.
    /// </summary>
    public static string? Resolve(string? contentDirectory, string? requestedPath)
    {
        if (string.IsNullOrWhiteSpace(contentDirectory) || string.IsNullOrWhiteSpace(requestedPath))
        {
            return null;
        }

        string root = Path.GetFullPath(contentDirectory);
        if (!Directory.Exists(root))
        {
            return null;
        }

        // Leading slashes are trimmed so Path.Combine cannot treat the request as rooted and drop
        // the content root.
        string normalized = requestedPath.Trim().TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
        string direct = Path.GetFullPath(Path.Combine(root, normalized));
        // The path is checked against the root after GetFullPath, so ".." segments that climb out
        // of the root are rejected.
        if (IsUnderRoot(root, direct) && File.Exists(direct))
        {
            return direct;
        }

        // Falls back to the bare filename, so "old/dir/app.db" can still match app.db somewhere
        // else in the pack.
        string name = Path.GetFileName(normalized);
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        string byName = Path.GetFullPath(Path.Combine(root, name));
        if (IsUnderRoot(root, byName) && File.Exists(byName))
        {
            return byName;
        }

        try
        {
            // The first match in enumeration order wins, so duplicate filenames in different
            // folders resolve by file-system order.
            foreach (string match in Directory.EnumerateFiles(root, name, SearchOption.AllDirectories))
            {
                string full = Path.GetFullPath(match);
                if (IsUnderRoot(root, full) && string.Equals(Path.GetFileName(full), name, StringComparison.OrdinalIgnoreCase))
                {
                    return full;
                }
            }
        }
        catch
        {
            return null;
        }

        return null;
    }

    private static bool IsUnderRoot(string root, string candidate)
    {
        string rootPrefix = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // An exact match with the root counts as inside, although File.Exists fails for a
        // directory.
        return candidate.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase) ||
               string.Equals(candidate, root.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
    }
}
