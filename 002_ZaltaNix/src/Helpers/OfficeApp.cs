/*
 * Maps a presentation type to an Office application and supplies that app's display name, protocol
 * scheme, executable name, prompt texts and team gating. SelectLocalFile picks which downloaded
 * file to hand over. It tries the fixed file names in preference order first, then falls back to
 * any file with a matching extension. A file is accepted only if resolvePath gives a non-empty
 * path that fileExists confirms. BuildOpenUri turns the chosen local path into an Office protocol
 * URI. For an unrecognized enum value, the scheme and executable fall back to PowerPoint, while
 * the name falls back to "Office", the candidate lists are empty and team gating is false.
 */
using System.IO;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

public static class OfficeApp
{
    /// <summary>
    /// Any parsed type other than PowerPoint, Excel or Word yields null, so the caller can treat
    /// the presentation as not an Office document.
    /// </summary>
    public static OfficeAppKind? FromPresentationType(string? raw)
    {
        return PresentationTypeHelper.Parse(raw) switch
        {
            PresentationType.PowerPoint => OfficeAppKind.PowerPoint,
            PresentationType.Excel => OfficeAppKind.Excel,
            PresentationType.Word => OfficeAppKind.Word,
            _ => null,
        };
    }

    public static string DisplayName(OfficeAppKind app) => app switch
    {
        OfficeAppKind.PowerPoint => "PowerPoint",
        OfficeAppKind.Excel => "Excel",
        OfficeAppKind.Word => "Word",
        _ => "Office",
    };

    public static string ProtocolScheme(OfficeAppKind app) => app switch
    {
        OfficeAppKind.PowerPoint => "ms-powerpoint",
        OfficeAppKind.Excel => "ms-excel",
        OfficeAppKind.Word => "ms-word",
        _ => "ms-powerpoint",
    };

    public static string ExeFileName(OfficeAppKind app) => app switch
    {
        OfficeAppKind.PowerPoint => "powerpnt.exe",
        OfficeAppKind.Excel => "excel.exe",
        OfficeAppKind.Word => "winword.exe",
        _ => "powerpnt.exe",
    };

    /// <summary>
    /// An unrecognized app returns false whatever the flags, so it is never treated as enabled.
    /// </summary>
    public static bool IsEnabledByTeam(
        OfficeAppKind app,
        bool powerpointEnabled,
        bool excelEnabled,
        bool wordEnabled) => app switch
    {
        OfficeAppKind.PowerPoint => powerpointEnabled,
        OfficeAppKind.Excel => excelEnabled,
        OfficeAppKind.Word => wordEnabled,
        _ => false,
    };

    public static bool IsEnabledByTeam(OfficeAppKind app, TeamCapabilities caps) =>
        IsEnabledByTeam(app, caps.PowerpointEnabled, caps.ExcelEnabled, caps.WordEnabled);

    /// <summary>
    /// Opening needs all three conditions: the team allows the app, the app is installed and a
    /// local copy exists.
    /// </summary>
    public static bool CanOpen(bool teamEnabled, bool installed, bool hasLocalFile) =>
        teamEnabled && installed && hasLocalFile;

    public static string PromptTitle(OfficeAppKind app) => $"Open in {DisplayName(app)}?";

    public static string PromptMessage(OfficeAppKind app) =>
        $"This file can be opened in Microsoft {DisplayName(app)}.";

    public static string PromptPrimaryText(OfficeAppKind app) => $"Open in {DisplayName(app)}";

    public const string PromptCloseText = "View in App";

    /// <summary>
    /// Array order is the preference order, so presentation.pptx is tried before .pptm, and .pptm
    /// before .ppt.
    /// </summary>
    private static readonly string[] PowerPointNames = ["presentation.pptx", "presentation.pptm", "presentation.ppt"];
    private static readonly string[] ExcelNames = ["presentation.xlsx", "presentation.xlsm", "presentation.xls"];
    private static readonly string[] WordNames = ["presentation.docx", "presentation.docm", "presentation.doc"];

    private static readonly string[] PowerPointExts = [".pptx", ".pptm", ".ppt"];
    private static readonly string[] ExcelExts = [".xlsx", ".xlsm", ".xls"];
    private static readonly string[] WordExts = [".docx", ".docm", ".doc"];
    private static readonly string[] Empty = [];

    public static PresentationFileEntity? SelectLocalFile(
        OfficeAppKind app,
        IReadOnlyList<PresentationFileEntity> files,
        Func<PresentationFileEntity, string?> resolvePath,
        Func<string, bool> fileExists)
    {
        ArgumentNullException.ThrowIfNull(files);
        ArgumentNullException.ThrowIfNull(resolvePath);
        ArgumentNullException.ThrowIfNull(fileExists);

        // The outer loop runs over candidate names, so the order of the candidate names decides
        // the result, not the order of the files list.
        foreach (var candidate in CandidateRelativePaths(app))
        {
            PresentationFileEntity? match = null;
            foreach (var f in files)
            {
                // Both sides are compared after normalizing and without regard to case. Example: "
                // /presentation.PPTX " normalizes to "presentation.PPTX", which matches
                // "presentation.pptx". A path like "docs/presentation.pptx" does not match here,
                // but the extension fallback below can still pick it.
                if (string.Equals(NormalizeRelative(f.Path), candidate, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first entry with this name is checked. If its file is missing on
                    // disk, the search moves on to the next candidate name.
                    match = f;
                    break;
                }
            }

            if (match is null)
                continue;

            var path = resolvePath(match);
            if (!string.IsNullOrEmpty(path) && fileExists(path))
                return match;
        }

        // Fallback in files-list order: the first entry whose name ends in one of the app's
        // extensions and whose file exists wins.
        foreach (var f in files)
        {
            if (!HasMatchingExtension(app, f))
                continue;
            var path = resolvePath(f);
            if (!string.IsNullOrEmpty(path) && fileExists(path))
                return f;
        }

        return null;
    }

    public static IReadOnlyList<string> CandidateRelativePaths(OfficeAppKind app) => app switch
    {
        OfficeAppKind.PowerPoint => PowerPointNames,
        OfficeAppKind.Excel => ExcelNames,
        OfficeAppKind.Word => WordNames,
        _ => Empty,
    };

    public static IReadOnlyList<string> Extensions(OfficeAppKind app) => app switch
    {
        OfficeAppKind.PowerPoint => PowerPointExts,
        OfficeAppKind.Excel => ExcelExts,
        OfficeAppKind.Word => WordExts,
        _ => Empty,
    };

    public static string BuildOpenUri(OfficeAppKind app, string localFilePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(localFilePath);
        var fileUri = new Uri(Path.GetFullPath(localFilePath)).AbsoluteUri;
        return $"{ProtocolScheme(app)}:ofe|u|{fileUri}";
    }

    private static bool HasMatchingExtension(OfficeAppKind app, PresentationFileEntity file)
    {
        // The file name comes from the normalized Path. If that is empty, the file name in the
        // Url's local path is used instead. A Url that cannot be parsed leaves the name empty, and
        // the check returns false.
        var pathName = Path.GetFileName(NormalizeRelative(file.Path));
        if (string.IsNullOrEmpty(pathName) && !string.IsNullOrEmpty(file.Url))
        {
            try
            {
                pathName = Path.GetFileName(new Uri(file.Url).LocalPath);
            }
            catch
            {
                /* ignore */
            }
        }

        if (string.IsNullOrEmpty(pathName))
            return false;

        foreach (var ext in Extensions(app))
        {
            // The extension is matched as a suffix without regard to case. ".ppt" does not match
            // "x.pptx", because that name ends in "x".
            if (pathName.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Null becomes empty. Surrounding whitespace and leading '/' are removed, then backslashes are
    /// turned into '/' so relative paths compare in one form.
    /// </summary>
    private static string NormalizeRelative(string? path) =>
        (path ?? string.Empty).Trim().TrimStart('/').Replace('\\', '/');
}
