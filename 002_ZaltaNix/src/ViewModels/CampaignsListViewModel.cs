/*
 * Keeps a local cache of campaigns loaded page by page from CampaignsService and shows a
 * name-filtered subset of it in the observable Campaigns list, keeping the selection by id across
 * reloads and edits. Reset loads replace the cache and start over without a cursor, while
 * load-more appends the next cursor page and skips ids already held. Each load records the page
 * generation and checks it again after awaiting and on the dispatcher, so a result can be dropped
 * once newer page state exists. Popup saves and deletes patch the cache and visible list in place,
 * and every change ends by recomputing the empty, offline, loading and list pane flags.
 */
using System.Collections.ObjectModel;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Campaigns;
using ZaltaNix.Services;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ZaltaNix.ViewModels;

/// <summary>
/// Campaigns list/detail with Facilities-style cursor pagination and empty panes.
/// </summary>
public sealed partial class CampaignsListViewModel : BaseViewModel
{
    /// <summary>
    /// Supplies pages of campaigns and the online state that picks the offline branch in LoadAsync.
    /// </summary>
    private readonly CampaignsService _service;
    private readonly ILogger<CampaignsListViewModel> _logger;
    /// <summary>
    /// UI-bound state is changed inside InvokeAsync callbacks on this dispatcher after awaits.
    /// </summary>
    private readonly Dispatcher _dispatcher;
    private readonly SearchDebouncer _searchDebounce = new();
    private const int SearchDebounceMs = 350;
    /// <summary>
    /// Tracks the next cursor, whether more pages exist, an in-flight append and the generation
    /// used to drop results from superseded loads.
    /// </summary>
    private readonly CursorPageState _page = new();
    /// <summary>
    /// Replaced on every reset load; its token is passed to the fetch.
    /// </summary>
    private CancellationTokenSource? _loadCts;

    /// <summary>Suppresses ListBox selection churn while rebuilding visible rows.</summary>
    public bool SuppressSelectionSync { get; private set; }

    [ObservableProperty]
    public partial ObservableCollection<CampaignResponse> Campaigns { get; set; } = [];

    [ObservableProperty]
    public partial CampaignResponse? SelectedCampaign { get; set; }

    [ObservableProperty]
    public partial string SearchText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    [ObservableProperty]
    public partial bool IsEmpty { get; set; }

    [ObservableProperty]
    public partial bool ShowEmpty { get; set; }

    [ObservableProperty]
    public partial bool ShowNoSearchMatches { get; set; }

    [ObservableProperty]
    public partial bool ShowOfflineEmpty { get; set; }

    [ObservableProperty]
    public partial bool ShowLoadingOverlay { get; set; }

    [ObservableProperty]
    public partial bool IsOffline { get; set; }

    [ObservableProperty]
    public partial bool ShowList { get; set; }

    [ObservableProperty]
    public partial bool HasMore { get; set; }

    [ObservableProperty]
    public partial bool IsLoadingMoreVisible { get; set; }

    /// <summary>
    /// Raised on each reset load after the first successful one, so bindings can tell a reload from
    /// the initial fill.
    /// </summary>
    [ObservableProperty]
    public partial int ListDataGeneration { get; set; }

    /// <summary>Local campaign cache; the name search filters it client-side.</summary>
    private List<CampaignResponse> _allCampaigns = [];
    /// <summary>
    /// Lets the first successful reset set this flag instead of bumping ListDataGeneration.
    /// </summary>
    private bool _hasCompletedInitialListLoad;

    public CampaignsListViewModel(CampaignsService service, ILogger<CampaignsListViewModel> logger, Dispatcher dispatcher)
    {
        _service = service;
        _logger = logger;
        _dispatcher = dispatcher;
        Title = "Campaigns";
    }

    /// <summary>
    /// Runs a reset load, the same path as Refresh, with the caller's cancellation token.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default) => await LoadAsync(reset: true, ct);

    /// <summary>Refresh — same Facilities-style cursor reset.</summary>
    [RelayCommand]
    private async Task RefreshAsync() => await LoadAsync(reset: true);

    /// <summary>
    /// Appends the next page using the stored cursor; it does nothing if the page state refuses to
    /// begin an append.
    /// </summary>
    [RelayCommand]
    private async Task LoadMoreAsync() => await LoadAsync(reset: false);

    /// <summary>Inserts or updates a campaign from a popup save — no list reload, no scroll jump.</summary>
    public void Upsert(CampaignResponse campaign)
    {
        // An existing campaign is replaced at its cached position; a new one goes to the front of
        // the cache.
        var masterIndex = _allCampaigns.FindIndex(c => c.Id == campaign.Id);
        if (masterIndex >= 0)
            _allCampaigns[masterIndex] = campaign;
        else
            _allCampaigns.Insert(0, campaign);

        var visibleIndex = IndexOfVisible(campaign.Id);
        SuppressSelectionSync = true;
        try
        {
            // A visible row is swapped in place; a hidden new campaign is shown only if its name
            // passes the current search, so a save cannot put a non-matching row into a filtered
            // list.
            if (visibleIndex >= 0)
                Campaigns[visibleIndex] = campaign;
            else if (MatchesNameFilter(campaign))
                Campaigns.Insert(0, campaign);

            // The selection is pointed at the new instance so it does not keep the stale object.
            if (SelectedCampaign?.Id == campaign.Id)
                SelectedCampaign = campaign;
        }
        finally
        {
            // Cleared in finally so an exception during the collection edits cannot leave
            // selection sync switched off.
            SuppressSelectionSync = false;
        }

        ApplyEmptyFlags();
    }

    /// <summary>Removes a campaign from the in-memory cache and visible list without full refresh.</summary>
    public void Remove(int id)
    {
        // Removes from both the cache and the visible list; an id in neither is ignored.
        _allCampaigns.RemoveAll(c => c.Id == id);
        var index = IndexOfVisible(id);

        SuppressSelectionSync = true;
        try
        {
            if (index >= 0)
                Campaigns.RemoveAt(index);

            if (SelectedCampaign?.Id == id)
                SelectedCampaign = null;
        }
        finally
        {
            SuppressSelectionSync = false;
        }

        ApplyEmptyFlags();
    }

    partial void OnSearchTextChanged(string value)
    {
        // Every keystroke reschedules the 350 ms wait, so typing quickly filters once after the
        // pause.
        _searchDebounce.Schedule(SearchDebounceMs);
        // Fire-and-forget: the handler must not block the property setter.
        _ = DebounceSearchAsync();
    }

    private async Task DebounceSearchAsync()
    {
        // Only when WaitAsync returns true does the filter run; otherwise the call ends without
        // touching the list.
        if (!await _searchDebounce.WaitAsync().ConfigureAwait(true))
            return;

        await _dispatcher.InvokeAsync(ApplyFilter);
    }

    private async Task LoadAsync(bool reset, CancellationToken ct = default)
    {
        if (reset)
        {
            SearchDebouncer.Replace(ref _loadCts, ct);
            _page.BeginReset();
        }
        else if (!_page.TryBeginAppend())
            return;

        var generation = _page.Generation;
        // Falls back to the caller's token when no load source exists.
        var token = _loadCts?.Token ?? ct;

        IsOffline = !_service.IsOnline;

        if (IsOffline)
        {
            await _dispatcher.InvokeAsync(() =>
            {
                _page.EndAppend();
                IsLoading = false;
                IsLoadingMoreVisible = false;
                ClearError();
                // A reset while offline clears the cache, selection and HasMore so the offline
                // empty pane shows; an append, or a dropped reset, only recomputes flags and keeps
                // the rows.
                if (reset && !_page.ShouldDrop(generation))
                {
                    _allCampaigns = [];
                    SelectedCampaign = null;
                    HasMore = false;
                    ApplyFilter();
                }
                else
                    ApplyEmptyFlags();
            });
            return;
        }

        // Reset shows the main loading state; append shows only the load-more indicator, leaving
        // current rows visible.
        if (reset)
        {
            IsLoading = true;
            ClearError();
            ApplyEmptyFlags();
        }
        else
            IsLoadingMoreVisible = true;

        try
        {
            var cursor = reset ? null : _page.NextCursor;
            // Requests 50 items; a null cursor asks for the first page.
            var page = await _service.FetchCampaignsAsync(cursor, 50, token).ConfigureAwait(true);

            // Checked again inside the dispatcher callback, since another load can start between
            // these two points.
            if (_page.ShouldDrop(generation))
                return;

            if (token.IsCancellationRequested)
            {
                await _dispatcher.InvokeAsync(StopLoadingUi);
                return;
            }

            await _dispatcher.InvokeAsync(() =>
            {
                if (_page.ShouldDrop(generation))
                    return;

                if (token.IsCancellationRequested)
                {
                    StopLoadingUi();
                    return;
                }

                var savedSelectionId = SelectedCampaign?.Id;
                if (reset)
                {
                    _allCampaigns = page.Data;
                    if (_hasCompletedInitialListLoad)
                        ListDataGeneration++;
                    else
                        _hasCompletedInitialListLoad = true;
                }
                else
                {
                    // Append dedupes by id: with cached ids 1, 2, 3 and a page of 3, 4, only 4 is
                    // added, so overlapping pages never repeat rows.
                    var seen = new HashSet<int>(_allCampaigns.Count);
                    foreach (var c in _allCampaigns)
                        seen.Add(c.Id);
                    foreach (var c in page.Data)
                    {
                        if (seen.Add(c.Id))
                            _allCampaigns.Add(c);
                    }
                }

                // Selection is looked up by id in the new cache; it becomes null if the campaign
                // is no longer present.
                if (savedSelectionId is { } sid)
                    SelectedCampaign = _allCampaigns.Find(c => c.Id == sid);

                _page.ApplyPage(page.NextCursor);
                HasMore = _page.HasMore;
                IsLoading = false;
                IsLoadingMoreVisible = false;
                ClearError();
                ApplyFilter();
            });
        }
        catch (Exception ex)
        {
            await _dispatcher.InvokeAsync(() =>
            {
                if (_page.ShouldDrop(generation))
                    return;

                // When the failure is not handled as a network error, only the loading UI is
                // stopped and the cached rows stay.
                if (!TrySetNetworkError(ex, _logger, UserFacingNetworkMessage.GenericNetwork, "Campaigns load failed"))
                {
                    StopLoadingUi();
                    return;
                }

                // A failed reset empties the cache and selection so stale rows are not shown under
                // an error; a failed append keeps what was loaded.
                if (reset)
                {
                    _allCampaigns = [];
                    SelectedCampaign = null;
                    IsLoading = false;
                    IsLoadingMoreVisible = false;
                    _page.EndAppend();
                    ApplyFilter();
                }
                else
                    StopLoadingUi();
            });
        }
    }

    /// <summary>
    /// Ends any loading indicator and append without touching cached data, then recomputes the pane
    /// flags.
    /// </summary>
    private void StopLoadingUi()
    {
        IsLoading = false;
        IsLoadingMoreVisible = false;
        _page.EndAppend();
        ApplyEmptyFlags();
    }

    private void ApplyFilter()
    {
        var search = SearchText?.Trim() ?? string.Empty;
        List<CampaignResponse> filtered;

        // An empty or whitespace-only search shows the whole cache; otherwise a case-insensitive
        // substring match on Name is used, with a null name treated as empty, so " sum " matches
        // "Summer Sale".
        if (string.IsNullOrEmpty(search))
            filtered = _allCampaigns;
        else
        {
            filtered = new List<CampaignResponse>(_allCampaigns.Count);
            foreach (var c in _allCampaigns)
            {
                if ((c.Name ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase))
                    filtered.Add(c);
            }
        }

        var savedSelectionId = SelectedCampaign?.Id;
        // Replace syncs the visible rows to the filtered list with selection sync switched off
        // through the callback, and returns the selected campaign's instance if it is still
        // visible.
        var selectedInNextList = ObservableCollectionReplace.Replace(
            Campaigns,
            filtered,
            c => c.Id,
            savedSelectionId,
            v => SuppressSelectionSync = v);

        // If the filter hides the selected campaign, the selection falls back to the cached
        // instance, so it persists across searches.
        if (savedSelectionId is { } sid)
            SelectedCampaign = selectedInNextList ?? _allCampaigns.Find(c => c.Id == sid);

        ApplyEmptyFlags(filtered.Count);
    }

    private int IndexOfVisible(int id)
    {
        for (var i = 0; i < Campaigns.Count; i++)
        {
            if (Campaigns[i].Id == id)
                return i;
        }

        return -1;
    }

    private bool MatchesNameFilter(CampaignResponse campaign)
    {
        var search = SearchText?.Trim() ?? string.Empty;
        if (search.Length == 0)
            return true;

        return (campaign.Name ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Pass the filtered count after replacing the visible list, or null to reuse <see cref="Campaigns" /> count (upsert / remove).
    /// </summary>
    private void ApplyEmptyFlags(int? filteredCount = null)
    {
        // Uses the visible count unless the caller passes the filtered count just computed.
        var filtered = filteredCount ?? Campaigns.Count;
        var state = ListPaneState.Compute(
            IsLoading,
            _allCampaigns.Count,
            filtered,
            IsOffline);

        // IsEmpty reflects the whole cache, not the filtered view; the pane choice between empty,
        // no matches, offline, loading overlay and list comes from ListPaneState.Compute.
        IsEmpty = _allCampaigns.Count == 0;
        ShowOfflineEmpty = state.ShowOfflineEmpty;
        ShowLoadingOverlay = state.ShowLoadingOverlay;
        ShowNoSearchMatches = state.ShowNoSearchMatches;
        ShowEmpty = state.ShowEmpty;
        ShowList = state.ShowList;
    }
}
