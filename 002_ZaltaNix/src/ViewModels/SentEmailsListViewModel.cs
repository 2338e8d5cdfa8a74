/*
 * Backs the sent-emails list pane. It loads cursor-paged search results from SentEmailsService,
 * debounces toolbar search typing, and works out which pane (list, loading overlay, offline,
 * empty) and which empty-state text to show. Reset loads come from initialize, refresh, filter
 * changes and search; they replace the list and restore the previous selection by id. Append loads
 * add only messages whose ids are not already listed. A generation captured from _page and the
 * token from _loadCts let results of a superseded load be discarded. Results are applied inside
 * dispatcher callbacks, and NotifyState recomputes the pane flags after every change.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Helpers;
using ZaltaNix.Models.SentEmails;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public sealed partial class SentEmailsListViewModel : BaseViewModel
{
    /// <summary>
    /// Quiet period in milliseconds after the last search-text change before a reload starts.
    /// </summary>
    private const int SearchDebounceMs = 350;

    private readonly SentEmailsService _service;
    private readonly ILogger<SentEmailsListViewModel> _logger;
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// Shared by OnSearchTextChanged, which schedules a reload, and ClearSearchTextWithoutReload,
    /// which cancels any pending one.
    /// </summary>
    private readonly SearchDebouncer _searchDebounce = new();
    /// <summary>
    /// Holds the next cursor and HasMore. Each load captures its Generation, and ShouldDrop checks
    /// it before any result is applied.
    /// </summary>
    private readonly CursorPageState _page = new();

    /// <summary>
    /// Replaced through SearchDebouncer.Replace on every reset load. Its token, or the caller's ct
    /// when it is null, governs the fetch.
    /// </summary>
    private CancellationTokenSource? _loadCts;
    /// <summary>
    /// Set on the first reset load that is applied. From then on each reset increments
    /// ListDataGeneration instead.
    /// </summary>
    private bool _hasCompletedInitialListLoad;
    /// <summary>
    /// True only during ClearSearchTextWithoutReload, so that assigning SearchText there does not
    /// trigger a debounced search.
    /// </summary>
    private bool _suppressSearchReload;
    /// <summary>
    /// Filters that produced the current first page, including which name field the search token
    /// was mapped to. LoadMore reuses them so later pages keep the same mapping. Cleared when a
    /// reset empties the list.
    /// </summary>
    private SentEmailFilters? _activeListFilters;

    /// <summary>
    /// Toggled by the ReplaceMessages callback while the collection is being swapped, so consumers
    /// can ignore selection changes the swap causes.
    /// </summary>
    public bool SuppressSelectionSync { get; private set; }

    [ObservableProperty]
    private ObservableCollection<SentEmailMessageResponse> _messages = new();

    [ObservableProperty]
    private SentEmailMessageResponse? _selectedMessage;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isEmpty;

    [ObservableProperty]
    private bool _isOffline;

    [ObservableProperty]
    private bool _showList;

    [ObservableProperty]
    private bool _showLoadingOverlay;

    [ObservableProperty]
    private bool _showOfflineEmpty;

    [ObservableProperty]
    private bool _showNoSentEmails;

    [ObservableProperty]
    private bool _showNoMatches;

    [ObservableProperty]
    private string _emptyListTitle = "No Sent Emails";

    [ObservableProperty]
    private string _emptyListMessage = "Emails you send through ZaltaNix will appear here.";

    [ObservableProperty]
    private string _emptyDetailTitle = "Select an Email";

    [ObservableProperty]
    private string _emptyDetailMessage =
        "Choose a message from the list to view its content and delivery history.";

    [ObservableProperty]
    private bool _hasMore;

    [ObservableProperty]
    private bool _isLoadingMoreVisible;

    public SentEmailFilters Filters { get; private set; } = SentEmailFilters.Default(0);

    [ObservableProperty]
    private bool _hasActiveSearchOrFilters;

    [ObservableProperty]
    private bool _isFiltersNonDefault;

    [ObservableProperty]
    private bool _showCriteriaBar;

    [ObservableProperty]
    private ObservableCollection<string> _criteriaLabels = new();

    [ObservableProperty]
    private bool _showEmptyCriteria;

    /// <summary>
    /// Incremented after every applied reset load except the first one.
    /// </summary>
    [ObservableProperty]
    private int _listDataGeneration;

    /// <summary>
    /// Each edit schedules a fresh debounce window and starts a search without awaiting it, unless
    /// the change came from ClearSearchTextWithoutReload.
    /// </summary>
    partial void OnSearchTextChanged(string value)
    {
        if (_suppressSearchReload)
            return;

        var token = _searchDebounce.Schedule(SearchDebounceMs);
        _ = DebouncedSearchAsync(token);
    }

    public SentEmailsListViewModel(
        SentEmailsService service,
        ILogger<SentEmailsListViewModel> logger,
        Dispatcher dispatcher)
    {
        _service = service;
        _logger = logger;
        _dispatcher = dispatcher;
        Title = "Sent Emails";
    }

    /// <summary>
    /// When no sender id is available, the method shows the sign-in error and stops without
    /// loading. Otherwise it resets Filters to the defaults for that sender and performs the first
    /// reset load.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        if (!_service.TryGetSenderId(out var senderId))
        {
            SetError("You're not signed in.");
            IsLoading = false;
            NotifyState();
            return;
        }

        Filters = SentEmailFilters.Default(senderId);
        UpdateCriteriaUi();
        await LoadAsync(reset: true, ct);
    }

    [RelayCommand]
    private async Task RefreshAsync() => await LoadAsync(reset: true);

    [RelayCommand]
    private async Task LoadMoreAsync() => await LoadAsync(reset: false);

    /// <summary>
    /// Clears the toolbar text before reloading, so the new filters alone decide the first page.
    /// </summary>
    public async Task ApplyFiltersAsync(SentEmailFilters filters)
    {
        Filters = filters;
        ClearSearchTextWithoutReload();
        UpdateCriteriaUi();
        await LoadAsync(reset: true);
    }

    /// <summary>
    /// Does nothing when no sender id is available, leaving the current filters and list in place.
    /// </summary>
    public async Task ResetFiltersAsync()
    {
        if (!_service.TryGetSenderId(out var senderId))
            return;

        Filters = SentEmailFilters.Default(senderId);
        ClearSearchTextWithoutReload();
        UpdateCriteriaUi();
        await LoadAsync(reset: true);
    }

    private void ClearSearchTextWithoutReload()
    {
        // Cancels a pending debounced search before the text is cleared.
        _searchDebounce.Cancel();
        _suppressSearchReload = true;
        SearchText = string.Empty;
        _suppressSearchReload = false;
    }

    private async Task DebouncedSearchAsync(CancellationToken token)
    {
        // Proceeds only when WaitAsync reports true; otherwise a later change or a cancel has
        // taken over.
        if (!await _searchDebounce.WaitAsync())
            return;

        UpdateCriteriaUi();
        await LoadAsync(reset: true, token);
    }

    /// <summary>
    /// Loads the first page for a full-name search, trying last-name token first, then first-name.
    /// </summary>
    private async Task<(SentEmailCursorPage Page, SentEmailFilters UsedFilters)> FetchFirstPageResolvingNameSearchAsync(
        CancellationToken token)
    {
        // First attempt maps a single-name search token to LastName.
        var primary = CloneFiltersWithSearch(
            Filters,
            SearchText,
            SentEmailFilters.SingleNameTokenField.LastName);

        var page = await _service
            .SearchAsync(primary, cursor: null, limit: 50, token)
            .ConfigureAwait(true);
        // Falls back only when the first page is empty and the text is a single name token. For
        // example, "smith" with zero last-name hits is retried as a first name.
        if (page.Data.Count > 0 || !SentEmailFilters.IsSingleNameSearchToken(SearchText))
            return (page, primary);

        var fallback = CloneFiltersWithSearch(
            Filters,
            SearchText,
            SentEmailFilters.SingleNameTokenField.FirstName);

        // When both mappings produce the same FirstName, LastName and Recipient, a second request
        // would repeat the first, so the empty page is returned as is.
        if (SameNameMapping(primary, fallback))
            return (page, primary);

        page = await _service
            .SearchAsync(fallback, cursor: null, limit: 50, token)
            .ConfigureAwait(true);

        return (page, fallback);
    }

    private void ReplaceMessages(IReadOnlyList<SentEmailMessageResponse> items)
    {
        ObservableCollectionReplace.Replace(Messages, items, suppressing =>
            SuppressSelectionSync = suppressing);
    }

    /// <summary>
    /// Compares only the three fields that toolbar search can set.
    /// </summary>
    private static bool SameNameMapping(SentEmailFilters a, SentEmailFilters b) =>
        a.FirstName == b.FirstName && a.LastName == b.LastName && a.Recipient == b.Recipient;

    private static SentEmailFilters CloneFiltersWithSearch(
        SentEmailFilters source,
        string searchText,
        SentEmailFilters.SingleNameTokenField field)
    {
        var clone = source.Clone();
        // Blank search text leaves the clone with the filters alone.
        if (!string.IsNullOrWhiteSpace(searchText))
            clone.ApplyToolbarSearch(searchText, field);
        return clone;
    }

    private async Task LoadAsync(bool reset, CancellationToken ct = default)
    {
        if (!_service.TryGetSenderId(out var senderId))
        {
            SetError("You're not signed in.");
            return;
        }

        // Refreshes the sender id on Filters at every load.
        Filters.SenderId = senderId;

        if (reset)
        {
            // A reset replaces the load token source and resets the paging state before anything
            // else, which makes older in-flight loads stale.
            SearchDebouncer.Replace(ref _loadCts, ct);
            _page.BeginReset();
        }
        else if (!_page.TryBeginAppend())
        {
            return;
        }

        // Captured now and checked when results arrive, so a load overtaken by a newer reset
        // changes nothing.
        var generation = _page.Generation;
        var token = _loadCts?.Token ?? ct;
        IsOffline = !_service.IsOnline;

        // Offline loads never call the service. They only settle the UI state.
        if (IsOffline)
        {
            await _dispatcher.InvokeAsync(() =>
            {
                // Only a reset that is still current clears the list; an offline append keeps the
                // existing items.
                if (reset && !_page.ShouldDrop(generation))
                {
                    ReplaceMessages([]);
                    SelectedMessage = null;
                    _activeListFilters = null;
                    HasMore = false;
                }

                IsLoading = false;
                IsLoadingMoreVisible = false;
                _page.EndAppend();
                ClearError();
                NotifyState();
            });
            return;
        }

        if (reset)
        {
            // The loading overlay appears only when the list is empty, so a refresh keeps the
            // current rows visible.
            if (Messages.Count == 0) IsLoading = true;
            ClearError();
            NotifyState();
        }
        else
        {
            IsLoadingMoreVisible = true;
        }

        try
        {
            SentEmailCursorPage page;
            SentEmailFilters usedFilters;

            if (reset)
            {
                (page, usedFilters) = await FetchFirstPageResolvingNameSearchAsync(token)
                    .ConfigureAwait(true);
            }
            else
            {
                // Appends reuse the filters of the current first page. Without them, the search
                // text is mapped to LastName.
                usedFilters = _activeListFilters ??
                              CloneFiltersWithSearch(
                                  Filters,
                                  SearchText,
                                  SentEmailFilters.SingleNameTokenField.LastName);

                page = await _service
                    .SearchAsync(usedFilters, _page.NextCursor, 50, token)
                    .ConfigureAwait(true);
            }

            // A cancelled load throws here and goes to the catch block instead of applying
            // results.
            token.ThrowIfCancellationRequested();

            await _dispatcher.InvokeAsync(() =>
            {
                if (_page.ShouldDrop(generation) || token.IsCancellationRequested)
                    return;

                var previousSelectedId = SelectedMessage?.Id;

                if (reset)
                {
                    ReplaceMessages(page.Data);
                    _activeListFilters = usedFilters;

                    // Reselects the message with the same id in the new page, or clears the
                    // selection if it is gone.
                    if (previousSelectedId is { } previousId)
                    {
                        SelectedMessage = null;
                        foreach (var message in Messages)
                        {
                            if (message.Id != previousId)
                                continue;

                            SelectedMessage = message;
                            break;
                        }
                    }
                    else
                    {
                        SelectedMessage = null;
                    }

                    if (_hasCompletedInitialListLoad)
                        ListDataGeneration++;
                    else
                        _hasCompletedInitialListLoad = true;
                }
                else
                {
                    // Deduplicates by id. If id 12 is already shown and comes back on the next
                    // page, it is skipped.
                    var knownIds = new HashSet<int>(Messages.Count);
                    foreach (var message in Messages)
                        knownIds.Add(message.Id);

                    foreach (var message in page.Data)
                    {
                        if (knownIds.Add(message.Id))
                            Messages.Add(message);
                    }
                }

                _page.ApplyPage(page.NextCursor);
                HasMore = _page.HasMore;
                IsLoading = false;
                IsLoadingMoreVisible = false;
                ClearError();
                NotifyState();
            });
        }
        catch (Exception ex)
        {
            await _dispatcher.InvokeAsync(() =>
            {
                // A failure from a superseded load is ignored.
                if (_page.ShouldDrop(generation))
                    return;

                _page.EndAppend();
                IsLoading = false;
                IsLoadingMoreVisible = false;

                // When TrySetNetworkError returns false, the list is left as it is and only the
                // state is refreshed.
                if (!TrySetNetworkError(
                        ex,
                        _logger,
                        UserFacingNetworkMessage.GenericNetwork,
                        "Sent emails load failed"))
                {
                    NotifyState();
                    return;
                }

                // A failed reset that did set the network error clears the list, selection and
                // active filters.
                if (reset)
                {
                    ReplaceMessages([]);
                    SelectedMessage = null;
                    _activeListFilters = null;
                }

                NotifyState();
            });
        }
    }

    private void UpdateCriteriaUi()
    {
        // Builds labels from both the filters and the search text and assigns a new collection.
        var labels = SentEmailFilters.SummaryLabels(Filters, SearchText);
        CriteriaLabels = new ObservableCollection<string>(labels);
        ShowCriteriaBar = labels.Count > 0;
        NotifyState();
    }

    private void NotifyState()
    {
        var searchOrFilters = Filters.IsNonDefault || !string.IsNullOrWhiteSpace(SearchText);
        HasActiveSearchOrFilters = searchOrFilters;
        IsFiltersNonDefault = Filters.IsNonDefault;

        // Messages.Count is passed for both count arguments.
        var panes = ListPaneState.Compute(
            IsLoading,
            Messages.Count,
            Messages.Count,
            IsOffline);

        IsEmpty = Messages.Count == 0 && !IsLoading;
        ShowLoadingOverlay = panes.ShowLoadingOverlay;
        ShowOfflineEmpty = panes.ShowOfflineEmpty;
        // The empty pane is split into "no matches" and "no sent emails" by whether search or
        // filters are active.
        ShowNoMatches = panes.ShowEmpty && searchOrFilters;
        ShowNoSentEmails = panes.ShowEmpty && !searchOrFilters;
        ShowList = panes.ShowList;

        // Runs last because it reads IsEmpty and CriteriaLabels, which are set above.
        ApplyEmptyCopy(searchOrFilters);
    }

    private void ApplyEmptyCopy(bool searchOrFilters)
    {
        if (searchOrFilters)
        {
            EmptyListTitle = "No Matching Emails";
            EmptyListMessage =
                "Try a last name, full name, email, or adjust filters. Subject is under Filter.";
            // The detail title reads "No Matching Emails" only when the list is empty. With
            // results it asks the user to pick a message.
            EmptyDetailTitle = IsEmpty ? "No Matching Emails" : "Select an Email";
            EmptyDetailMessage = "Showing results for:";
            ShowEmptyCriteria = CriteriaLabels.Count > 0;
        }
        else
        {
            EmptyListTitle = "No Sent Emails";
            EmptyListMessage =
                "Emails you send through ZaltaNix will appear here.";
            ShowEmptyCriteria = false;

            // Without search or filters, the detail pane repeats the list's empty text only when
            // nothing is listed.
            if (IsEmpty)
            {
                EmptyDetailTitle = "No Sent Emails";
                EmptyDetailMessage =
                    "Emails you send through ZaltaNix will appear here.";
            }
            else
            {
                EmptyDetailTitle = "Select an Email";
                EmptyDetailMessage =
                    "Choose a message from the list to view its content and delivery history.";
            }
        }
    }
}
