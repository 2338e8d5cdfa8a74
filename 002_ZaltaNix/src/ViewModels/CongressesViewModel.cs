/*
 * Loads congress events from the data service, syncing first on a forced refresh or the first load
 * of a session, keeps the full result in memory, and shows a subset filtered by time window,
 * test-event visibility and search text. Loading continues off the UI thread and pushes its
 * results through the dispatcher. Search edits are debounced, while time-filter and test-toggle
 * changes refilter at once from the cached rows. Every refilter replaces the bound collection,
 * carries the selection through the replace helper, and recomputes the empty, no-match and list
 * flags.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public sealed partial class CongressesViewModel : BaseViewModel
{
    private const string PrefShowTestCongresses = "pref_show_test_congresses";

    private readonly EventDataService _dataService;
    private readonly ISettingsService _settings;
    private readonly ILogger<CongressesViewModel> _logger;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;

    /// <summary>
    /// Only changed through the callback that ReplaceCongresses hands to the replace helper.
    /// </summary>
    public bool SuppressSelectionSync { get; private set; }

    private readonly SearchDebouncer _searchDebounce = new();
    /// <summary>
    /// Unfiltered rows from the last successful load. Every local refilter starts from here, so
    /// filtering never calls the data service.
    /// </summary>
    private List<EventEntity> _allRows = [];
    
    [ObservableProperty]
    private string _searchText = string.Empty;
    
    [ObservableProperty]
    private bool _isLoading;
    
    [ObservableProperty]
    private ObservableCollection<EventEntity> _congresses = [];
    
    [ObservableProperty]
    private bool _isEmpty;
    
    [ObservableProperty]
    private bool _showList;
    
    [ObservableProperty]
    private bool _showNoMatches;

    [ObservableProperty]
    private bool _hasAnyCongresses;

    [ObservableProperty]
    private bool _showTestCongresses = true;

    [ObservableProperty]
    private EventEntity? _selectedCongress;

    [ObservableProperty]
    private CongressTimeFilter _timeFilter = CongressTimeFilter.CurrentAndUpcoming;

    public string TimeFilterLabel => LabelFor(TimeFilter);

    public bool IsSearching => !string.IsNullOrWhiteSpace(SearchText);

    public string SearchResultCountText =>
        Congresses.Count == 1 ? "1 result" : $"{Congresses.Count} results";

    public static string LabelFor(CongressTimeFilter filter) => filter switch
    {
        CongressTimeFilter.Past => "Past",
        CongressTimeFilter.All => "All Congresses",
        _ => "Current & Upcoming"
    };
    
    public CongressesViewModel(EventDataService dataService, ISettingsService settings, ILogger<CongressesViewModel> logger, System.Windows.Threading.Dispatcher dispatcher)
    {
        _dataService = dataService;
        _settings = settings;
        _logger = logger;
        _dispatcher = dispatcher;
        Title = "Congresses";
        // Assigns the backing field rather than the property, so OnShowTestCongressesChanged does
        // not run during construction and neither writes the setting back nor filters.
        _showTestCongresses = settings.GetValue(PrefShowTestCongresses, defaultValue: true);
    }
    
    [RelayCommand]
    public Task LoadCongressesAsync() => LoadCongressesAsync(forceSync: false);

    public async Task LoadCongressesAsync(bool forceSync)
    {
        // Re-entrancy guard: a call made while a load is running returns at once instead of
        // starting a second sync.
        if (IsLoading) return;
        try
        {
            IsLoading = true;
            ShowList = false;
            IsEmpty = false;
            ClearError();
            var shouldSync = forceSync || !_dataService.HasSyncedThisSession;
            var syncOk = true;
            if (shouldSync)
            {
                if (forceSync) _dataService.ResetSyncFlag();
                syncOk = await _dataService.SyncEventsAsync().ConfigureAwait(false);
            }
            // Stored events are read even when the sync failed, so older rows can still be shown.
            var events = await _dataService.GetEventsAsync().ConfigureAwait(false);

            if (!syncOk)
            {
                // If the sync fails and nothing is stored, the error is the generic failure text.
                // If 12 events are stored, those rows still appear alongside the could-not-refresh
                // message.
                SetError(events.Count == 0
                    ? "Failed to load congresses."
                    : UserFacingNetworkMessage.CouldNotRefresh);
            }

            // ConfigureAwait(false) above may leave execution off the UI thread, so the bound
            // collection and flags are updated through the dispatcher.
            await _dispatcher.InvokeAsync(() =>
            {
                _allRows = events;
                HasAnyCongresses = events.Count > 0;
                ReplaceCongresses(ApplyFilters(events));
                // IsLoading is cleared before ApplyListState, because both the pane state and
                // ShowList read it.
                IsLoading = false;
                ApplyListState();
            });
        }
        catch (Exception ex)
        {
            TrySetNetworkError(ex, _logger, "Failed to load congresses.", "Error loading congresses");
            // After an exception, _allRows and Congresses keep their previous contents, and only
            // the loading flags are reset.
            await _dispatcher.InvokeAsync(() =>
            {
                IsLoading = false;
                ApplyListState();
            });
        }
    }
    
    [RelayCommand]
    public Task RefreshAsync() => LoadCongressesAsync(forceSync: true);
    
    [RelayCommand]
    public Task SearchAsync()
    {
        ApplyLocalFilters();
        return Task.CompletedTask;
    }

    partial void OnSearchTextChanged(string value)
    {
        // Each keystroke reschedules the debouncer and starts its own waiter, and only a waiter
        // whose WaitAsync returns true goes on to filter.
        _searchDebounce.Schedule(SearchDebouncer.DefaultDelayMs);
        _ = DebouncedSearchAsync();
    }

    private async Task DebouncedSearchAsync()
    {
        if (!await _searchDebounce.WaitAsync().ConfigureAwait(false)) return;
        // Skipped while loading, because the load applies the current SearchText itself when it
        // finishes.
        if (IsLoading) return;
        await _dispatcher.InvokeAsync(ApplyLocalFilters);
    }

    private void ApplyLocalFilters()
    {
        HasAnyCongresses = _allRows.Count > 0;
        ReplaceCongresses(ApplyFilters(_allRows));
        ApplyListState();
    }
    
    private void ApplyListState()
    {
        var state = ListPaneState.Compute(
            isLoading: IsLoading,
            totalCount: HasAnyCongresses ? _allRows.Count : 0,
            visibleCount: Congresses.Count);
        IsEmpty = state.ShowEmpty;
        ShowNoMatches = state.ShowNoSearchMatches;
        ShowList = state.ShowList && !IsLoading;
        // Both properties are computed, so their change notifications must be raised by hand after
        // each refilter.
        OnPropertyChanged(nameof(IsSearching));
        OnPropertyChanged(nameof(SearchResultCountText));
    }
    
    private void ReplaceCongresses(IReadOnlyList<EventEntity> rows)
    {
        // The old selection's Id is passed to the helper, and the helper's return value becomes
        // the new selection.
        var preservedSelectionId = SelectedCongress?.Id;
        SelectedCongress = ObservableCollectionReplace.Replace(Congresses, rows, static e => e.Id, preservedSelectionId, v => SuppressSelectionSync = v);
    }

    /// <summary>
    /// All checks must pass for a row to be kept, and the All time filter applies no date check.
    /// The search text is trimmed, so a search of "  vienna " matches a location of "Vienna", while
    /// whitespace-only text counts as no search. utcNow lets callers fix the clock.
    /// </summary>
    public static List<EventEntity> ApplyFilters(
        IReadOnlyList<EventEntity> rows,
        CongressTimeFilter timeFilter,
        bool showTestCongresses,
        DateTime? utcNow = null,
        string? searchText = null)
    {
        var now = utcNow ?? DateTime.UtcNow;
        var trimmed = searchText?.Trim();
        var hasSearch = !string.IsNullOrEmpty(trimmed);
        var result = new List<EventEntity>(rows.Count);
        foreach (var e in rows)
        {
            if (!showTestCongresses && e.IsTestEvent) continue;
            if (timeFilter == CongressTimeFilter.Past && !e.IsInPast(now)) continue;
            if (timeFilter == CongressTimeFilter.CurrentAndUpcoming && e.IsInPast(now)) continue;
            if (hasSearch && !MatchesSearch(e, trimmed!)) continue;
            result.Add(e);
        }
        return result;
    }

    private List<EventEntity> ApplyFilters(List<EventEntity> rows) =>
        ApplyFilters(rows, TimeFilter, ShowTestCongresses, searchText: SearchText);

    /// <summary>
    /// The name, the location (skipped when blank) and the formatted date range are each checked
    /// with a case-insensitive, current-culture substring test.
    /// </summary>
    private static bool MatchesSearch(EventEntity e, string trimmed) =>
        e.Name.Contains(trimmed, StringComparison.CurrentCultureIgnoreCase)
        || (!string.IsNullOrWhiteSpace(e.Location) && e.Location.Contains(trimmed, StringComparison.CurrentCultureIgnoreCase))
        || e.FormattedDateRange.Contains(trimmed, StringComparison.CurrentCultureIgnoreCase);

    partial void OnTimeFilterChanged(CongressTimeFilter value)
    {
        OnPropertyChanged(nameof(TimeFilterLabel));
        // The label is notified first, then the cached rows are refiltered without reloading.
        ApplyLocalFilters();
    }

    partial void OnShowTestCongressesChanged(bool value)
    {
        // The setting is saved without awaiting, and the list is refiltered immediately.
        _ = _settings.SetValueAsync(PrefShowTestCongresses, value);
        ApplyLocalFilters();
    }
}
