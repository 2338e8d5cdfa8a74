using System.IO;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>Rules of "Export…" on a presentation: who may export, which file, and the save dialog's defaults.</summary>
public static class PresentationExport
{
    /// <summary>
    /// The team must allow export of this presentation, and its content must be one file that can
    /// be saved elsewhere (PDF, video, image or Office); HTML packages and web links cannot.
    /// </summary>
    public static bool IsAllowed(PresentationEntity? presentation)
    {
        if (presentation is null || !presentation.CanBeExported)
            return false;
        var type = PresentationTypeHelper.Parse(presentation.Type);
        return PresentationTypeHelper.IsPdfType(type)
               || PresentationTypeHelper.IsVideoType(type)
               || PresentationTypeHelper.IsImageType(type)
               || PresentationTypeHelper.IsOfficeType(type);
    }

    /// <summary>The main content row when it is on disk; for Office types any native file on disk.</summary>
    public static PresentationFileEntity? SelectExportFile(
        PresentationEntity presentation,
        IReadOnlyList<PresentationFileEntity> files,
        Func<PresentationFileEntity, string?> getLocalPath,
        Func<string, bool> fileExists)
    {
        ArgumentNullException.ThrowIfNull(presentation);
        ArgumentNullException.ThrowIfNull(getLocalPath);
        ArgumentNullException.ThrowIfNull(fileExists);
        if (files is null || files.Count == 0)
            return null;

        var content = PresentationContentResolver.SelectContentFile(presentation, files);
        if (content is not null && getLocalPath(content) is { Length: > 0 } path && fileExists(path))
            return content;

        return OfficeApp.FromPresentationType(presentation.Type) is { } app
            ? OfficeApp.SelectLocalFile(app, files, getLocalPath, fileExists)
            : null;
    }

    /// <summary>The remembered folder, else Downloads, else Documents — the first that exists.</summary>
    public static string ResolveInitialDirectory(
        string? remembered,
        string? downloads,
        string? documents,
        Func<string, bool> directoryExists)
    {
        ArgumentNullException.ThrowIfNull(directoryExists);
        foreach (var candidate in new[] { remembered, downloads, documents })
        {
            if (!string.IsNullOrWhiteSpace(candidate) && directoryExists(candidate))
                return candidate;
        }
        return documents ?? string.Empty;
    }

    /// <summary>
    /// The presentation name made safe for a file name, with the source file's extension, e.g.
    /// "Q3: Results" + "presentation.pdf" gives "Q3_ Results.pdf". A blank name uses the source name.
    /// </summary>
    public static string SuggestedFileName(PresentationEntity presentation, string sourcePath)
    {
        ArgumentNullException.ThrowIfNull(presentation);
        var extension = Path.GetExtension(sourcePath) ?? string.Empty;
        var invalid = Path.GetInvalidFileNameChars().Concat(['<', '>', ':', '"', '/', '\\', '|', '?', '*']).ToHashSet();
        var name = new string((presentation.Name ?? string.Empty).Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray())
            .Trim().TrimEnd('.');
        if (name.Length == 0)
            name = Path.GetFileNameWithoutExtension(sourcePath);
        if (extension.Length > 0 && name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            return name;
        return name + extension;
    }

    /// <summary>Save dialog filter: the source's own type first, then all files.</summary>
    public static string BuildFilter(string sourcePath)
    {
        const string all = "All files (*.*)|*.*";
        var extension = Path.GetExtension(sourcePath);
        if (string.IsNullOrEmpty(extension))
            return all;
        var bare = extension.TrimStart('.').ToLowerInvariant();
        var label = bare switch
        {
            "pdf" => "PDF document",
            "pptx" or "pptm" or "ppt" => "PowerPoint presentation",
            "xlsx" or "xlsm" or "xls" => "Excel workbook",
            "docx" or "docm" or "doc" => "Word document",
            _ => bare.ToUpperInvariant() + " file",
        };
        return $"{label} (*.{bare})|*.{bare}|{all}";
    }

    /// <summary>Folder of the saved file, offered first next time; null when it has none.</summary>
    public static string? DirectoryToRemember(string? destination)
    {
        if (string.IsNullOrWhiteSpace(destination))
            return null;
        var directory = Path.GetDirectoryName(destination);
        return string.IsNullOrEmpty(directory) ? null : directory;
    }
}
