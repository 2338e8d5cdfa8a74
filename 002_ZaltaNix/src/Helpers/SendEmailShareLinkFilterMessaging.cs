/*
 * Builds the status and empty-state messages for the share-link template picker. A usable file
 * name is quoted in the text; otherwise the wording falls back to "this file".
 */
namespace ZaltaNix.Helpers;

/// <summary>
/// Copy for the standalone share-link flow where the picked Files/Spaces
/// shape which templates are offered.
/// </summary>
public static class SendEmailShareLinkFilterMessaging
{
    public const string StatusTitle = "Sending this file by email";

    public static string StatusDetail(string? fileName)
    {
        var name = UsableFileName(fileName);
        return name is null
            ? "Only templates that can include a link to this file are listed."
            : $"Only templates that can include a link to “{name}” are listed.";
    }

    public static string EmptyMessage(string? fileName)
    {
        var name = UsableFileName(fileName);
        return name is null
            ? "None of your templates can include a link to this file. Ask your admin for a template that can share files by link, or start Send Email without choosing a file first."
            : $"None of your templates can include a link to “{name}”. Ask your admin for a template that can share files by link, or start Send Email without choosing a file first.";
    }

    private static string? UsableFileName(string? fileName)
    {
        // Blank names and the exact placeholder "Selected File" (ordinal, case-sensitive) count as
        // no name.
        if (string.IsNullOrWhiteSpace(fileName) ||
            string.Equals(fileName, "Selected File", StringComparison.Ordinal))
        {
            return null;
        }

        // Trimming makes " Q3.pdf " quote as "Q3.pdf".
        return fileName.Trim();
    }
}
