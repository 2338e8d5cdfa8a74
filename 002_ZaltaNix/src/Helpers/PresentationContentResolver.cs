using System.IO;
using ZaltaNix.Data.Entities;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Helpers;

/// <summary>
/// Finds a presentation's main content among its file rows and on disk, and the viewer that shows
/// it. The server names the main file in <see cref="PresentationEntity.MainPath"/> (relative to the
/// presentation directory); when that is missing, the file is picked by the presentation type.
/// </summary>
public static class PresentationContentResolver
{
    private static readonly string[] PdfExts = [".pdf", ".epub"];
    private static readonly string[] VideoExts = [".mp4", ".m4v", ".mov", ".webm", ".avi", ".wmv", ".mkv"];
    private static readonly string[] ImageExts = [".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp"];
    private static readonly string[] HtmlExts = [".html", ".htm"];
    private static readonly string[] HtmlEntryNames = ["index.html", "index.htm"];

    /// <summary>Rows without a presentation code take the presentation's, so their local path resolves.</summary>
    public static void StampPresentationCode(PresentationEntity presentation, IEnumerable<PresentationFileEntity> files)
    {
        ArgumentNullException.ThrowIfNull(presentation);
        if (files is null || string.IsNullOrEmpty(presentation.Code))
            return;
        foreach (var file in files)
        {
            if (string.IsNullOrEmpty(file.PresentationCode))
                file.PresentationCode = presentation.Code;
        }
    }

    /// <summary>
    /// The row named by MainPath; otherwise the first row of the type's kind (for PDF the
    /// presentation.pdf row first, never an image, which is only a thumbnail). HTML and URL
    /// presentations fall back to their first row, since the entry page is found on disk later.
    /// </summary>
    public static PresentationFileEntity? SelectContentFile(PresentationEntity presentation, IReadOnlyList<PresentationFileEntity>? files)
    {
        ArgumentNullException.ThrowIfNull(presentation);
        if (files is null || files.Count == 0)
            return null;

        var main = Normalize(presentation.MainPath);
        if (main.Length > 0)
        {
            var named = files.FirstOrDefault(f => string.Equals(Normalize(f.Path), main, StringComparison.OrdinalIgnoreCase));
            if (named is not null)
                return named;
        }

        var type = PresentationTypeHelper.Parse(presentation.Type);
        if (PresentationTypeHelper.IsPdfType(type))
            return files.FirstOrDefault(f => string.Equals(Normalize(f.Path), "presentation.pdf", StringComparison.OrdinalIgnoreCase))
                ?? FirstWith(files, PdfExts);
        if (PresentationTypeHelper.IsVideoType(type))
            return FirstWith(files, VideoExts);
        if (PresentationTypeHelper.IsImageType(type))
            return FirstWith(files, ImageExts);
        if (OfficeApp.FromPresentationType(presentation.Type) is { } app)
        {
            foreach (var candidate in OfficeApp.CandidateRelativePaths(app))
            {
                var named = files.FirstOrDefault(f => string.Equals(Normalize(f.Path), candidate, StringComparison.OrdinalIgnoreCase));
                if (named is not null)
                    return named;
            }
            return FirstWith(files, OfficeApp.Extensions(app));
        }
        if (PresentationTypeHelper.IsHtmlType(type) || PresentationTypeHelper.IsUrlType(type))
        {
            return files.FirstOrDefault(f => HtmlEntryNames.Contains(Normalize(f.Path), StringComparer.OrdinalIgnoreCase))
                ?? FirstWith(files, HtmlExts)
                ?? files[0];
        }

        // Unknown type: the first row the viewer could show, judged by its extension.
        return files.FirstOrDefault(f => KindOf(f) is not null);
    }

    /// <summary>The viewer for the presentation type; an unknown type is judged by the content file.</summary>
    public static ViewerContentType DetectContentType(PresentationEntity presentation, PresentationFileEntity? contentFile)
    {
        ArgumentNullException.ThrowIfNull(presentation);
        var type = PresentationTypeHelper.Parse(presentation.Type);
        if (PresentationTypeHelper.IsPdfType(type)) return ViewerContentType.Pdf;
        if (PresentationTypeHelper.IsHtmlType(type) || PresentationTypeHelper.IsUrlType(type)) return ViewerContentType.Html;
        if (PresentationTypeHelper.IsVideoType(type)) return ViewerContentType.Video;
        if (PresentationTypeHelper.IsImageType(type)) return ViewerContentType.Image;
        if (PresentationTypeHelper.IsOfficeType(type)) return ViewerContentType.Office;

        if (contentFile is not null && KindOf(contentFile) is { } kind)
            return kind;
        return string.IsNullOrEmpty(presentation.ExternalUrl) ? ViewerContentType.Unsupported : ViewerContentType.Html;
    }

    /// <summary>Full path of MainPath under the presentation directory; null when there is none or it leaves the directory.</summary>
    public static string? GetMainFileLocalPath(PresentationEntity presentation, string presentationsDir)
    {
        ArgumentNullException.ThrowIfNull(presentation);
        var main = Normalize(presentation.MainPath);
        if (main.Length == 0 || string.IsNullOrEmpty(presentationsDir) || main.Split('/').Contains("..") || Path.IsPathRooted(main))
            return null;
        return Path.Combine(presentationsDir, main.Replace('/', Path.DirectorySeparatorChar));
    }

    /// <summary>
    /// The HTML entry page on disk: MainPath when it is a file (or index.html inside it when it is
    /// a folder), else index.html / index.htm at the root, else the shallowest index.html below.
    /// </summary>
    public static string? FindMainHtmlFile(string presentationsDir, string? mainPath)
    {
        if (string.IsNullOrEmpty(presentationsDir) || !Directory.Exists(presentationsDir))
            return null;

        var main = Normalize(mainPath);
        if (main.Length > 0 && !main.Split('/').Contains("..") && !Path.IsPathRooted(main))
        {
            var full = Path.Combine(presentationsDir, main.Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(full))
                return full;
            if (Directory.Exists(full) && EntryIn(full) is { } inFolder)
                return inFolder;
        }

        if (EntryIn(presentationsDir) is { } atRoot)
            return atRoot;

        return Directory.EnumerateFiles(presentationsDir, "index.htm*", SearchOption.AllDirectories)
            .Where(p => HtmlEntryNames.Contains(Path.GetFileName(p), StringComparer.OrdinalIgnoreCase))
            .OrderBy(p => p.Count(c => c == Path.DirectorySeparatorChar))
            .ThenBy(p => p, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
    }

    /// <summary>
    /// True when the file the viewer would open exists: the HTML entry page for HTML, the MainPath
    /// file or else the selected content row for everything else. A URL presentation with an
    /// external address needs nothing on disk.
    /// </summary>
    public static bool IsMainContentOnDisk(
        PresentationEntity presentation,
        IReadOnlyList<PresentationFileEntity> files,
        Func<PresentationFileEntity, string?> getLocalPath,
        string presentationsDir)
    {
        ArgumentNullException.ThrowIfNull(presentation);
        ArgumentNullException.ThrowIfNull(getLocalPath);
        var type = PresentationTypeHelper.Parse(presentation.Type);
        if (PresentationTypeHelper.IsUrlType(type) && !string.IsNullOrEmpty(presentation.ExternalUrl))
            return true;
        if (PresentationTypeHelper.IsHtmlType(type))
            return FindMainHtmlFile(presentationsDir, presentation.MainPath) is not null;

        if (GetMainFileLocalPath(presentation, presentationsDir) is { } mainPath && File.Exists(mainPath))
            return true;
        var content = SelectContentFile(presentation, files);
        return content is not null && getLocalPath(content) is { Length: > 0 } path && File.Exists(path);
    }

    private static string? EntryIn(string dir)
    {
        foreach (var name in HtmlEntryNames)
        {
            var candidate = Path.Combine(dir, name);
            if (File.Exists(candidate))
                return candidate;
        }
        return null;
    }

    private static PresentationFileEntity? FirstWith(IReadOnlyList<PresentationFileEntity> files, IReadOnlyList<string> exts) =>
        files.FirstOrDefault(f => exts.Contains(Extension(f), StringComparer.OrdinalIgnoreCase));

    private static ViewerContentType? KindOf(PresentationFileEntity file)
    {
        var ext = Extension(file);
        if (PdfExts.Contains(ext, StringComparer.OrdinalIgnoreCase)) return ViewerContentType.Pdf;
        if (HtmlExts.Contains(ext, StringComparer.OrdinalIgnoreCase)) return ViewerContentType.Html;
        if (VideoExts.Contains(ext, StringComparer.OrdinalIgnoreCase)) return ViewerContentType.Video;
        if (ImageExts.Contains(ext, StringComparer.OrdinalIgnoreCase)) return ViewerContentType.Image;
        foreach (var app in new[] { OfficeAppKind.PowerPoint, OfficeAppKind.Excel, OfficeAppKind.Word })
        {
            if (OfficeApp.Extensions(app).Contains(ext, StringComparer.OrdinalIgnoreCase))
                return ViewerContentType.Office;
        }
        return null;
    }

    /// <summary>Extension of the row's path, or of its URL when the path has none.</summary>
    private static string Extension(PresentationFileEntity file)
    {
        var ext = Path.GetExtension(Normalize(file.Path));
        if (string.IsNullOrEmpty(ext) && Uri.TryCreate(file.Url, UriKind.Absolute, out var uri))
            ext = Path.GetExtension(uri.LocalPath);
        return ext ?? string.Empty;
    }

    private static string Normalize(string? path) =>
        (path ?? string.Empty).Trim().Replace('\\', '/').TrimStart('/');
}
