/*
 * Maps a navigation URL or a path to an existing file inside a package folder.
 * TryResolveNavigation turns file URIs and URLs on the local server's origin into paths and passes
 * them to TryResolve. TryResolve normalises the path, confines it to the root through IsUnderRoot,
 * and then requires the file to exist.
 */
namespace ZaltaNix.Helpers;

using System;
using System.IO;

public static class PresentationPackPath
{
    public static bool TryResolveNavigation(string packageRoot, string localServerUrl, Uri url, out string fullPath)
    {
        fullPath = string.Empty;
        if (url.IsFile)
            return TryResolve(packageRoot, url.LocalPath, out fullPath);

        if (url.IsAbsoluteUri && WebPresentationNavigationPolicy.IsLocalOrigin(localServerUrl, url.AbsoluteUri))
        {
            // For "/slides/a%20b.html" on the local origin this yields "slides/a b.html"; URLs on
            // other origins resolve to nothing.
            var relative = url.AbsolutePath.TrimStart('/');
            return TryResolve(packageRoot, Uri.UnescapeDataString(relative), out fullPath);
        }

        return false;
    }

    public static bool TryResolve(string packageRoot, string relativeOrAbsolute, out string fullPath)
    {
        fullPath = string.Empty;
        if (string.IsNullOrWhiteSpace(relativeOrAbsolute))
            return false;

        if (IsWindowsAbsolute(relativeOrAbsolute))
        {
            fullPath = Path.GetFullPath(relativeOrAbsolute);
            if (!IsUnderRoot(packageRoot, fullPath))
                return false;
            return File.Exists(fullPath);
        }

        if (string.IsNullOrWhiteSpace(packageRoot))
            return false;

        var root = Path.GetFullPath(packageRoot);
        var trimmed = relativeOrAbsolute.TrimStart('/', '\\')
            .Replace('/', Path.DirectorySeparatorChar);
        // GetFullPath collapses "..", so "../other.txt" lands outside the root and is rejected
        // below.
        fullPath = Path.GetFullPath(Path.Combine(root, trimmed));
        if (!IsUnderRoot(root, fullPath))
            return false;

        return File.Exists(fullPath);
    }

    /// <summary>
    /// True for drive forms such as "C:\x" and for UNC forms that start with two backslashes.
    /// </summary>
    private static bool IsWindowsAbsolute(string path)
        => path.Length >= 2 && (path[1] == ':' || path.StartsWith("\\\\", StringComparison.Ordinal));

    private static bool IsUnderRoot(string packageRoot, string fullPath)
    {
        if (string.IsNullOrWhiteSpace(packageRoot))
            return true;

        var root = Path.GetFullPath(packageRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var candidate = Path.GetFullPath(fullPath);
        // The appended separator matters: with root "C:\pack", the path "C:\package\a" fails while
        // "C:\pack\a" passes; the root itself also passes.
        return candidate.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
               || string.Equals(candidate, root, StringComparison.OrdinalIgnoreCase);
    }
}
