/*
 * Carries the list page's edit-filters and reset-filters callbacks to the empty detail page.
 */
namespace ZaltaNix.Views.SentEmails;

public sealed class SentEmailSplitHost
{
    public required Action EditFilters { get; init; }

    public required Func<Task> ResetFilters { get; init; }
}
