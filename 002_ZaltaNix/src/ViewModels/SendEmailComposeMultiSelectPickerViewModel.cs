using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Helpers;

namespace ZaltaNix.ViewModels;

/// <summary>
/// Shared Add-flow chrome + selection logic for Compose email pickers (Attach / Field /
/// Signature). Subclasses supply the catalog, page copy, search predicate and final commit.
/// </summary>
public abstract partial class SendEmailComposeMultiSelectPickerViewModel : BaseViewModel
{
    private readonly ILogger _logger;
    private readonly List<SendEmailComposeMultiSelectItem> _catalog = [];

    public ObservableCollection<SendEmailComposeMultiSelectItem> FilteredItems { get; } = [];
    public ObservableCollection<SendEmailComposeMultiSelectRow> FilteredRows { get; } = [];

    protected HashSet<int> SelectedIds { get; } = [];

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _loadError;

    [ObservableProperty]
    private bool _hasLoadError;

    [ObservableProperty]
    private bool _showEmpty;

    [ObservableProperty]
    private bool _showSearchEmpty;

    [ObservableProperty]
    private bool _showList;

    [ObservableProperty]
    private bool _showLoadingOverlay;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string _confirmTitle = "Add";

    [ObservableProperty]
    private bool _canConfirm;

    [ObservableProperty]
    private double _cardWidth = 320;

    [ObservableProperty]
    private double _screenshotHeight = 160;

    [ObservableProperty]
    private int _gridColumnCount = 3;

    /// <summary>Page title.</summary>
    public abstract string NavigationTitle { get; }

    /// <summary>Search placeholder copy.</summary>
    public abstract string SearchPrompt { get; }

    /// <summary>Single-line title for the default empty-state card.</summary>
    public abstract string EmptyTitle { get; }

    /// <summary>Body copy for the default empty-state card.</summary>
    public abstract string EmptyDescription { get; }

    /// <summary>Automation id for the page root.</summary>
    public abstract string RootAutomationId { get; }

    public event Action? RequestCancel;

    public event Action? RequestConfirm;

    protected int SelectedCount => SelectedIds.Count;

    protected SendEmailComposeMultiSelectPickerViewModel(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Writes the current selection into <paramref name="compose"/>.
    /// </summary>
    public abstract void Commit(SendEmailComposeViewModel compose);

    /// <summary>Loads the catalog for this picker.</summary>
    protected abstract Task LoadAsync();

    public async Task InitializeAsync()
    {
        // Re-entrant calls while a load is in flight are dropped instead of queued; the in-flight
        // load's finally block refreshes the view.
        if (IsLoading)
        {
            return;
        }

        try
        {
            SetBusy(true);
            IsLoading = true;
            LoadError = null;
            HasLoadError = false;
            // Publishes the loading overlay before awaiting, since RebuildFiltered only runs once
            // the load has finished.
            NotifyPaneState();
            await LoadAsync();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Compose multi-select load failed ({Title})", NavigationTitle);
            LoadError = UserFacingNetworkMessage.ForFailure(ex, "Something went wrong. Please try again.");
            HasLoadError = true;
        }
        finally
        {
            IsLoading = false;
            SetBusy(false);
            // Runs on success, failure and cancellation alike, so the panes, confirm state and
            // rows always reflect the final IsLoading and HasLoadError values.
            RebuildFiltered();
        }
    }

    /// <summary>
    /// Substring predicate gating <see cref="FilteredItems"/>. Default uses the shared
    /// <see cref="SendEmailComposeMultiSelectItem.Title"/>; subclasses may override to extend the predicate.
    /// </summary>
    protected virtual bool ItemMatchesSearch(SendEmailComposeMultiSelectItem item, string query)
    {
        return item.Title.Contains(query, StringComparison.CurrentCultureIgnoreCase);
    }

    protected void ResetSelection(IEnumerable<int> ids)
    {
        SelectedIds.Clear();
        foreach (int id in ids)
        {
            SelectedIds.Add(id);
        }
    }

    protected void ReplaceCatalog(IEnumerable<SendEmailComposeMultiSelectItem> items)
    {
        HashSet<int> previousIds = new(_catalog.Count);
        foreach (SendEmailComposeMultiSelectItem item in _catalog)
        {
            previousIds.Add(item.Id);
        }

        _catalog.Clear();
        _catalog.AddRange(items);

        HashSet<int> catalogIds = new(_catalog.Count);
        foreach (SendEmailComposeMultiSelectItem item in _catalog)
        {
            catalogIds.Add(item.Id);
        }

        // Drops selected ids that the refreshed catalog no longer contains; ids that no catalog has
        // held yet (such as an initial selection) are kept. Ids kept for fallback must
        // be resolved from the initial list in ResolveSelected.
        SelectedIds.RemoveWhere(id => previousIds.Contains(id) && !catalogIds.Contains(id));
    }

    /// <summary>
    /// Resolves the current selection to a materialized list, preferring the catalog instance
    /// and falling back to <paramref name="initial"/> for IDs the latest catalog refresh dropped.
    /// </summary>
    protected List<T> ResolveSelected<T>(Dictionary<int, T> byId, IReadOnlyList<T> initial, Func<T, int> idOf)
        where T : class
    {
        List<T> result = new(SelectedIds.Count);
        // Ordered by id so the committed list is deterministic; HashSet enumeration order is not.
        foreach (int id in SelectedIds.OrderBy(static x => x))
        {
            if (byId.TryGetValue(id, out T? match))
            {
                result.Add(match);
                continue;
            }

            // Linear scan of initial for ids missing from byId; ids found in neither are silently
            // omitted, so the result can be shorter than SelectedCount.
            foreach (T item in initial)
            {
                if (idOf(item) == id)
                {
                    result.Add(item);
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Fits <see cref="CardWidth"/> / <see cref="ScreenshotHeight"/> / <see cref="GridColumnCount"/>
    /// to the available picker width. Rebuilds rows only when the column count changes.
    /// </summary>
    public void UpdateLayoutForWidth(double availableWidth)
    {
        if (availableWidth <= 0)
        {
            return;
        }

        double nextCard = SendEmailComposeTemplateGridLayout.CardWidthFor(availableWidth);
        int nextColumns = SendEmailComposeTemplateGridLayout.ColumnsForWidth(availableWidth);
        // Sub-half-pixel drift is ignored so repeated size events with near-identical widths don't
        // churn bindings.
        bool cardChanged = Math.Abs(CardWidth - nextCard) >= 0.5;
        bool columnsChanged = GridColumnCount != nextColumns;

        if (!cardChanged && !columnsChanged)
        {
            return;
        }

        CardWidth = nextCard;
        ScreenshotHeight = SendEmailComposeTemplateGridLayout.ScreenshotHeightFor(nextCard);

        // Rows are rebuilt only on a column change because a card width change alone is picked up
        // through the CardWidth binding.
        if (columnsChanged)
        {
            GridColumnCount = nextColumns;
            RebuildRows();
        }
    }

    [RelayCommand]
    private void Toggle(SendEmailComposeMultiSelectItem? item)
    {
        if (item is null)
        {
            return;
        }

        // HashSet.Add returns false when the id is already present, which makes this a toggle: add
        // if absent, otherwise remove.
        if (!SelectedIds.Add(item.Id))
        {
            SelectedIds.Remove(item.Id);
        }

        item.IsSelected = SelectedIds.Contains(item.Id);
        RefreshConfirm();
    }

    private bool CanExecuteConfirm()
    {
        return CanConfirm;
    }

    [RelayCommand(CanExecute = nameof(CanExecuteConfirm))]
    private void Confirm()
    {
        // Re-checked because a command can still be invoked directly even when CanExecute is
        // false.
        if (!CanExecuteConfirm())
        {
            return;
        }
        RequestConfirm?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        RequestCancel?.Invoke();
    }

    /// <summary>
    /// Single path that turns catalog, search text and selection into visible state. Order matters:
    /// pane flags read FilteredItems.Count, and rows are chunked from FilteredItems, so both must
    /// run after the list is refilled.
    /// </summary>
    private void RebuildFiltered()
    {
        FilteredItems.Clear();
        // Whitespace-only search text counts as no query, matching the IsNullOrWhiteSpace check in
        // NotifyPaneState.
        string query = SearchText.Trim();
        bool hasQuery = query.Length > 0;
        foreach (SendEmailComposeMultiSelectItem item in _catalog)
        {
            if (hasQuery && !ItemMatchesSearch(item, query))
            {
                continue;
            }
            // Items are shared instances from the catalog, so the checkmark is reapplied from
            // SelectedIds on every rebuild rather than trusted from the previous filter pass.
            item.IsSelected = SelectedIds.Contains(item.Id);
            FilteredItems.Add(item);
        }
        NotifyPaneState();
        RefreshConfirm();
        RebuildRows();
    }

    private void RefreshConfirm()
    {
        // Blocked while the catalog failed so the user cannot push a stale selection through.
        ConfirmTitle = SendEmailComposeMultiSelectCopy.ConfirmTitle(SelectedCount);
        // With zero selected the button stays disabled, so confirming never hands the subclass an
        // empty selection.
        CanConfirm = SelectedCount > 0 && !HasLoadError;
        // CanConfirm is a plain property; the command must be told explicitly to re-query
        // CanExecuteConfirm.
        ConfirmCommand.NotifyCanExecuteChanged();
    }

    private void NotifyPaneState()
    {
        bool isSearch = !string.IsNullOrWhiteSpace(SearchText);
        // Both counts are the filtered count, so an empty search result is reported as empty; the
        // flags below split that into the search-empty and default-empty cards.
        ListPaneState panes = ListPaneState.Compute(
            isLoading: IsLoading,
            totalCount: FilteredItems.Count,
            visibleCount: FilteredItems.Count,
            hasError: HasLoadError);
        ShowLoadingOverlay = panes.ShowLoadingOverlay;
        ShowEmpty = panes.ShowEmpty && !isSearch;
        ShowSearchEmpty = panes.ShowEmpty && isSearch;
        // Hides the list during a reload even if earlier items are still present.
        ShowList = panes.ShowList && !IsLoading;
    }

    private void RebuildRows()
    {
        FilteredRows.Clear();
        foreach (var chunk in SendEmailComposeTemplateGridLayout.BuildRows(FilteredItems, GridColumnCount))
        {
            FilteredRows.Add(new SendEmailComposeMultiSelectRow(chunk));
        }
    }

    partial void OnSearchTextChanged(string value) => RebuildFiltered();
}
