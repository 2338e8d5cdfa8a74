/*
 * Holds fixed titles, search prompts, empty-state and load-failure strings, and button labels for
 * the file and space multi-select pickers. Only the confirm button label varies, with the selected
 * count: 0 or a negative count gives "Add", and 3 gives "Add 3".
 */
namespace ZaltaNix.Helpers;

/// <summary>Pure button/title/empty copy for compose multi-select modals.</summary>
public static class SendEmailComposeMultiSelectCopy
{
    public const string FilesTitle = "Select Files";
    public const string SpacesTitle = "Select Spaces";

    public const string FilesSearchPrompt = "Search files";
    public const string SpacesSearchPrompt = "Search spaces";

    public const string FilesEmptyTitle = "No Files";
    public const string FilesEmptyDescription = "No shareable files match this template and search.";

    public const string SpacesEmptyTitle = "No Spaces";
    public const string SpacesEmptyDescription = "No spaces are available for this template.";

    /// <summary>
    /// Search-empty copy is shared by both pickers, unlike the per-kind empty titles above.
    /// </summary>
    public const string SearchEmptyTitle = "No Results";
    public const string SearchEmptyDescription = "Try a different search.";

    public const string LoadFailedTitle = "Couldn’t Load";
    public const string LoadFailed = "Something went wrong. Please try again.";

    /// <summary>Primary button: empty → Add.</summary>
    public const string ConfirmNone = "Add";

    /// <summary>Primary button: Add N when N &gt; 0.</summary>
    public static string ConfirmTitle(int selectedCount) =>
        selectedCount <= 0 ? ConfirmNone : $"Add {selectedCount}";

    public const string Cancel = "Cancel";
}
