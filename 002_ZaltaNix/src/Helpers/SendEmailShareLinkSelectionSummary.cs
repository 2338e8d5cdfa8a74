namespace ZaltaNix.Helpers;

/// <summary>
/// Short selection count for Send Email share-link pickers (Files / Spaces cards).
/// </summary>
public static class SendEmailShareLinkSelectionSummary
{
    /// <summary>Empty when nothing is selected; otherwise e.g. "3 files selected".</summary>
    public static string Text(int fileCount, int spaceCount)
    {
        // Zero and negative counts both count as nothing selected.
        if (fileCount <= 0 && spaceCount <= 0)
        {
            return string.Empty;
        }

        if (spaceCount <= 0)
        {
            return fileCount == 1 ? "1 file selected" : $"{fileCount} files selected";
        }

        if (fileCount <= 0)
        {
            return spaceCount == 1 ? "1 space selected" : $"{spaceCount} spaces selected";
        }

        // Both kinds selected share one trailing "selected", e.g. 1 and 3 give "1 file, 3 spaces
        // selected".
        var files = fileCount == 1 ? "1 file" : $"{fileCount} files";
        var spaces = spaceCount == 1 ? "1 space" : $"{spaceCount} spaces";
        return $"{files}, {spaces} selected";
    }
}
