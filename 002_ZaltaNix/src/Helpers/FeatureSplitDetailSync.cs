using ZaltaNix.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Keeps a split view's detail pane in step with the list selection: the no-list message when the
/// list is empty, the select prompt when nothing is selected, and otherwise the selected row's
/// detail, where a page already showing that id is kept.
/// </summary>
public static class FeatureSplitDetailSync
{
    /// <param name="showEmpty">When given, shows the page's own empty detail in place of the split's empty panel.</param>
    public static void Apply(
        FeatureSplitView split,
        bool suppressSelectionSync,
        bool listEmpty,
        string noListTitle,
        string noListMessage,
        string noSelectionTitle,
        string noSelectionMessage,
        int? selectedId,
        Func<int?> getDetailId,
        Action<int> onShowDetail,
        Action onClearDetail,
        Action? showEmpty = null)
    {
        // A selection the code itself is changing must not rebuild the pane.
        if (suppressSelectionSync)
            return;

        if (listEmpty || selectedId is not { } id)
        {
            onClearDetail();
            if (showEmpty is not null)
                showEmpty();
            else if (listEmpty)
                split.ShowEmpty(noListTitle, noListMessage);
            else
                split.ShowEmpty(noSelectionTitle, noSelectionMessage);
            return;
        }

        if (getDetailId() != id)
            onShowDetail(id);
    }
}
