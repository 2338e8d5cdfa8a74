/*
 * Loads and refreshes the library catalog and drives single and bulk presentation downloads for
 * the content view model. LoadInitialDataAsync paints from the local cache first, then classifies
 * the launch and may start a background network sync through RunCatalogSyncAsync. That sync
 * reloads the local database on success and applies a catalog error layout on failure.
 * ApplyFilters projects _allPresentations through the label filter into card view models, reusing
 * cards by id through _cardsById and replacing bound collections only when their order changes.
 * Downloads are handed to the orchestrator, while a 250 ms dispatcher timer polls its state into
 * cards showing a download overlay; UI-bound state is changed through the dispatcher.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZaltaNix.ViewModels;

/// <summary>Main library/content view model.</summary>
public sealed partial class ContentViewModel : BaseViewModel
{
    /// <summary>
    /// Syncs metadata unless we skipped because offline with a cached library.
    /// </summary>
    /// <param name="raiseSyncStarted">When true, fires <see cref="PresentationDataService.SyncStarted"/> once at the start of sync.</param>
    /// <param name="userInitiated">User-initiated syncs always run, including while offline.</param>
    private async Task RunCatalogSyncAsync(bool raiseSyncStarted, bool userInitiated)
    {
        // Offline: a background sync with a cached library returns with no error shown and leaves
        // the local data on screen, while a user-initiated sync, or one with nothing cached, goes
        // on to show the not-connected copy.
        if (!_connectivity.IsConnected)
        {
            if (!userInitiated && HasData)
            {
                _logger.LogInformation("Content network sync skipped (offline, cached library)");
                return;
            }

            // Uses the string overload, which shows the copy and fails any pending team switch but
            // never reloads from the database.
            await FinishCatalogFailureAsync(UserFacingNetworkMessage.NotConnected).ConfigureAwait(false);
            return;
        }

        // Waits for the startup session check; if it reports false or the user is not signed in,
        // the method returns with no error layout and without failing a pending team switch.
        if (!await _auth.WhenStartupSessionChecked.ConfigureAwait(false) || !_auth.IsAuthenticated)
        {
            _logger.LogInformation("Content network sync skipped (startup session not confirmed)");
            return;
        }

        try
        {
            // A false result is a handled failure whose cause the service keeps in
            // LastSyncFailure; that cause can be null, which the Exception? overload accepts.
            var syncOk = await _dataService.SyncAllDataAsync(raiseSyncStarted).ConfigureAwait(false);
            if (!syncOk)
            {
                var failure = _dataService.LastSyncFailure;
                if (failure is not null)
                    _logger.LogWarning(failure, "Content catalog sync failed; applying catalog error layout");
                else
                    _logger.LogWarning("Content catalog sync failed without an exception");
                await FinishCatalogFailureAsync(failure).ConfigureAwait(false);
                return;
            }

            // InvokeAsync with an async method gives an operation whose result is that method's
            // Task: the outer await waits for the dispatcher to start the reload and the inner
            // await waits for the reload to finish, so the error is cleared only after fresh rows
            // are shown.
            await (await _dispatcher.InvokeAsync(ReloadFromDbAsync)).ConfigureAwait(false);

            await RunOnUIThreadAsync(ClearCatalogError).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Also catches exceptions from the reload and the UI calls above, not only from the
            // sync service.
            _logger.LogWarning(ex, "Content catalog sync failed");
            await FinishCatalogFailureAsync(ex).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Error path for an exception or a null cause: the error layout is applied and a pending team
    /// switch is failed before any reload is tried.
    /// </summary>
    private async Task FinishCatalogFailureAsync(Exception? failure)
    {
        await RunOnUIThreadAsync(() => ApplyCatalogFailure(failure)).ConfigureAwait(false);
        FailPendingTeamSwitch(Localization.Strings.Settings_TeamSwitchRefreshFailed);

        // With nothing cached there is nothing to reload, so the error layout applied above stays
        // as it is.
        if (!HasData)
            return;

        // Same double await as the success path. The cached library is reloaded after a failure so
        // the screen still shows local data, and this only runs when there is data to show. The
        // reload clears the error, so the failure's message is set again for the open bar.
        var message = ErrorMessage;
        await (await _dispatcher.InvokeAsync(ReloadFromDbAsync)).ConfigureAwait(false);
        await RunOnUIThreadAsync(() =>
        {
            SetError(message);
            // Runs again so the empty hero and error layout follow the restored error state rather
            // than the cleared one.
            SyncIsEmpty();
        }).ConfigureAwait(false);
    }

    private async Task FinishCatalogFailureAsync(string copy)
    {
        await RunOnUIThreadAsync(() => ApplyCatalogCopy(copy)).ConfigureAwait(false);
        FailPendingTeamSwitch(Localization.Strings.Settings_TeamSwitchRefreshFailed);
    }

    /// <summary>
    /// Stores the services, builds the label filter over the same data service, reads the grid and
    /// folder-tree preferences with true as the default, and subscribes to orchestrator and
    /// recently-updated events, which Detach later removes.
    /// </summary>
    public ContentViewModel(
        PresentationDataService dataService,
        IPresentationDownloadService downloadService,
        PresentationDownloadOrchestrator orchestrator,
        PresentationOpenService openService,
        SearchService searchService,
        PresentationRemoteSearchService remoteSearch,
        SearchAnalyticsService searchAnalytics,
        ISettingsService settings,
        IPresentationExportService export,
        ITransientSuccessFeedback successFeedback,
        IAppDialogs dialogs,
        IAuthenticationService auth,
        TeamSwitchService teamSwitch,
        IConnectivityService connectivity,
        PlaylistEditor playlistEditor,
        PlaylistSyncService playlistSync,
        ILogger<ContentViewModel> logger,
        Dispatcher dispatcher)
    {
        _dataService = dataService;
        _downloadService = downloadService;
        _orchestrator = orchestrator;
        _openService = openService;
        _searchService = searchService;
        _remoteSearch = remoteSearch;
        _searchAnalytics = searchAnalytics;
        _settings = settings;
        _export = export;
        _successFeedback = successFeedback;
        _dialogs = dialogs;
        _auth = auth;
        _teamSwitch = teamSwitch;
        _connectivity = connectivity;
        _playlistEditor = playlistEditor;
        _playlistSync = playlistSync;
        _logger = logger;
        _dispatcher = dispatcher;
        LabelFilter = new ContentLabelFilter(dataService);

        Title = Localization.Strings.Shell_Nav_Home;
        CurrentFolderName = Localization.Strings.Shell_Nav_Home;

        _isGridView = settings.GetValue("content_view_mode_grid", true);
        _isFolderTreeOpen = settings.GetValue("content_folder_tree_open", true);

        _orchestrator.StateChanged += OnOrchestratorStateChanged;

        _dataService.RecentlyUpdatedCleared += OnRecentlyUpdatedCleared;
    }

    public ContentLabelFilter LabelFilter { get; }

    /// <summary>
    /// The soft overlay needs data underneath it; with an empty library it stays off, and the
    /// first-login case keeps IsLoading on instead.
    /// </summary>
    public bool ShowCatalogUpdatingOverlay =>
        ShouldShowSoftUpdatingOverlay(HasData, IsBackgroundCatalogSyncing, IsRefreshing);

    public bool ShowEmptyHero =>
        ComputeShowEmptyHero(HasData, IsLoading, _dataService.HasSyncedThisSession, HasError);

    /// <summary>
    /// All four conditions must hold, so an empty library that has not synced this session, is
    /// still loading or has a catalog error does not show the hero.
    /// </summary>
    public static bool ComputeShowEmptyHero(bool hasData, bool isLoading, bool hasSyncedThisSession, bool hasCatalogError = false) =>
        !hasData && !isLoading && hasSyncedThisSession && !hasCatalogError;

    /// <summary>
    /// Order matters: a sync this session wins over the data check, so hasData false with
    /// hasSyncedThisSession true gives AlreadySyncedThisSession; only no data and no sync gives
    /// FirstLoginEmpty.
    /// </summary>
    public static CatalogLaunchKind ClassifyCatalogLaunch(bool hasData, bool hasSyncedThisSession)
    {
        if (hasSyncedThisSession)
            return CatalogLaunchKind.AlreadySyncedThisSession;
        if (!hasData)
            return CatalogLaunchKind.FirstLoginEmpty;
        return CatalogLaunchKind.ReturningCache;
    }

    /// <summary>
    /// True only for FirstLoginEmpty, the same case LoadInitialDataAsync handles by passing
    /// holdFullPageLoading true.
    /// </summary>
    public static bool ShouldHoldFullPageLoading(bool hasData, bool hasSyncedThisSession) =>
        ClassifyCatalogLaunch(hasData, hasSyncedThisSession) == CatalogLaunchKind.FirstLoginEmpty;

    public static bool ShouldShowSoftUpdatingOverlay(bool hasData, bool isBackgroundSyncing, bool isRefreshing) =>
        hasData && (isBackgroundSyncing || isRefreshing);

    public bool HasPresentations => Presentations.Count > 0;

    public bool ShowLibraryGrid => IsGridView && HasData;

    public bool ShowLibraryList => !IsGridView && HasData;

    /// <summary>
    /// These three properties are computed from the collections and IsGridView, so they are raised
    /// by hand whenever those may have changed.
    /// </summary>
    private void NotifyPresentationLayout()
    {
        OnPropertyChanged(nameof(HasPresentations));
        OnPropertyChanged(nameof(ShowLibraryGrid));
        OnPropertyChanged(nameof(ShowLibraryList));
    }

    public bool HasFolders => Folders.Count > 0;

    public bool HasBulkDownloadFailures => BulkDownloadFailureCount > 0;

    public bool HasDownloadFailure => LastDownloadFailure != null;

    public string DownloadFailureTitle => LastDownloadFailure?.PresentationName ?? string.Empty;

    /// <summary>
    /// With no failure, LastDownloadFailure?.Category is null, which only the discard arm matches,
    /// so the generic text comes back; HasDownloadFailure tells whether a failure is actually set.
    /// </summary>
    public string DownloadFailureMessage => LastDownloadFailure?.Category switch
    {
        DownloadErrorCategory.NoInternet => "Check your internet connection and try again.",
        DownloadErrorCategory.ServerError => "The server is having trouble right now. Please try again in a moment.",
        DownloadErrorCategory.FileNotFound => "One or more files could not be found on the server.",
        DownloadErrorCategory.Timeout => "The download took too long. Try again when you have a stronger connection.",
        DownloadErrorCategory.EmptyPresentation => "This presentation has no files to download.",
        DownloadErrorCategory.NotEnoughStorage => "Not enough storage. Free space, then try again.",
        _ => "Something went wrong. Please try again or contact your administrator."
    };

    /// <summary>
    /// The backing field is changed only by RefreshHasDownloadableContent, which raises this
    /// property.
    /// </summary>
    public bool HasDownloadableContent => _hasDownloadableContent;

    [RelayCommand]
    public async Task LoadInitialDataAsync()
    {
        // IsLoading also guards reentry: a second call while a load, or a held first-login sync,
        // is running returns at once.
        if (IsLoading) return;

        try
        {
            IsLoading = true;
            ClearCatalogError();
            // Both stopwatches start together; paint is read once the cached tree and empty state
            // are shown, total at the end of the method.
            var total = Stopwatch.StartNew();
            var paint = Stopwatch.StartNew();

            await ApplyPendingContentHandoffAsync();

            await RebuildFolderTreeAsync();
            // forcePublishScroll false skips rebuilding LibraryItems during this cache paint.
            await RunOnUIThreadAsync(() => UpdateEmptyState(forcePublishScroll: false));

            _logger.LogInformation(
                LogContext.WithScreen("Content")
                    .Merge(LogContext.WithDuration(paint.ElapsedMilliseconds)),
                "Content cache paint: {ElapsedMs}ms presentations={Presentations} folders={Folders}",
                paint.ElapsedMilliseconds, Presentations.Count, Folders.Count);

            // Never block the library page on the network — `SyncAllDataAsync` runs in `RunBackgroundFirstSessionSyncAsync`.
            var launchKind = ClassifyCatalogLaunch(HasData, _dataService.HasSyncedThisSession);

            _logger.LogInformation(
                "Content launch kind={Kind} hasData={HasData} hasSyncedThisSession={Synced} presentations={Presentations} folders={Folders}",
                launchKind, HasData, _dataService.HasSyncedThisSession, Presentations.Count, Folders.Count);

            // FirstLoginEmpty keeps IsLoading true until the background sync's finally clears it;
            // ReturningCache drops IsLoading at once and syncs behind the soft overlay; an
            // already-synced session makes no network call.
            switch (launchKind)
            {
                case CatalogLaunchKind.FirstLoginEmpty:
                    KickBackgroundFirstSessionSync(holdFullPageLoading: true);
                    break;
                case CatalogLaunchKind.ReturningCache:
                    await RunOnUIThreadAsync(() => IsLoading = false);
                    KickBackgroundFirstSessionSync(holdFullPageLoading: false);
                    break;
                case CatalogLaunchKind.AlreadySyncedThisSession:
                    await RunOnUIThreadAsync(() => IsLoading = false);
                    _logger.LogInformation("Content network sync skipped (already synced this session)");
                    break;
            }

            _logger.LogInformation("Content LoadInitialData total (cache path): {ElapsedMs}ms", total.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading initial data");
            // Clears both loading flags so neither the full-page loader nor the soft overlay is
            // left on after the failure.
            await RunOnUIThreadAsync(() =>
            {
                IsLoading = false;
                IsBackgroundCatalogSyncing = false;
                ApplyCatalogFailure(ex);
            });
        }
    }

    /// <summary>
    /// The task is discarded so LoadInitialDataAsync returns without waiting for the network.
    /// </summary>
    private void KickBackgroundFirstSessionSync(bool holdFullPageLoading) =>
        _ = RunBackgroundFirstSessionSyncAsync(holdFullPageLoading);

    private async Task RunBackgroundFirstSessionSyncAsync(bool holdFullPageLoading)
    {
        try
        {
            // When holdFullPageLoading is true the full-page loader is already up through
            // IsLoading, so the soft overlay flag is not set as well.
            await RunOnUIThreadAsync(() =>
            {
                if (!holdFullPageLoading)
                    IsBackgroundCatalogSyncing = true;
            });

            await RunCatalogSyncAsync(raiseSyncStarted: true, userInitiated: false)
                .ConfigureAwait(false);
        }
        finally
        {
            // Runs after a successful, failed or skipped sync; for FirstLoginEmpty this is where
            // IsLoading finally turns false.
            await RunOnUIThreadAsync(() =>
            {
                IsBackgroundCatalogSyncing = false;
                if (holdFullPageLoading)
                    IsLoading = false;
            });
        }
    }

    [RelayCommand]
    public async Task ReloadFromDbAsync()
    {
        var sw = Stopwatch.StartNew();
        try
        {
            try
            {
                // preferRebindOnly rebuilds the scope even when nothing looks changed. ReloadFromDb is
                // called after a sync, when entity rows may differ while the ids stay the same.
                await LoadCurrentScopeAsync(preferRebindOnly: true, clearSearch: false);
                await RebuildFolderTreeAsync();

                _logger.LogInformation("Content ReloadFromDb: {ElapsedMs}ms presentations={Presentations} folders={Folders}",
                    sw.ElapsedMilliseconds, Presentations.Count, Folders.Count);
            }
            catch (Exception ex)
            {
                // Reload errors are logged and not rethrown, so a sync that awaits this reload
                // carries on to its next step.
                _logger.LogError(ex, "Error reloading content from local DB after {ElapsedMs}ms", sw.ElapsedMilliseconds);
            }
        }
        finally
        {
            // Complete team-switch attempts after the screen has reflected
            // local cache — covers success, validation failure, and uncaught
            // errors inside the inner reload.
            await CompletePendingTeamSwitchAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Label loading failures are only logged and never shown to the user as a catalog error.
    /// </summary>
    private async Task RefreshLabelsAsync()
    {
        try
        {
            await LabelFilter.ReloadAsync();
            await RunOnUIThreadAsync(LabelFilter.RebuildOptions);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load presentation labels");
        }
    }

    /// <summary>
    /// Raises HasDownloadableContent only when the computed value changes, for example when the
    /// first eligible presentation appears.
    /// </summary>
    private void RefreshHasDownloadableContent()
    {
        var value = DownloadAllEligibility.Any(_allPresentations);
        if (_hasDownloadableContent == value)
            return;
        _hasDownloadableContent = value;
        OnPropertyChanged(nameof(HasDownloadableContent));
    }

    /// <summary>
    /// Projects _allPresentations into cards in source order, skipping ids the label filter
    /// rejects. A card already in _cardsById is rebound to the new entity and refreshed from the
    /// orchestrator's state; otherwise a new card is built with that state, which is the dictionary
    /// default when no download is known. For example 10 presentations with 6 allowed and 4 already
    /// carded log reused=4 created=2.
    /// </summary>
    private bool ApplyFilters()
    {
        var sw = Stopwatch.StartNew();
        var existing = _cardsById;
        var cards = new List<PresentationCardViewModel>(_allPresentations.Count);
        var reused = 0;

        foreach (var presentation in _allPresentations)
        {
            if (!LabelFilter.Allows(presentation.Id))
                continue;

            if (existing.TryGetValue(presentation.Id, out var card))
            {
                card.RebindEntity(presentation);
                _orchestrator.DownloadStates.TryGetValue(presentation.Id, out var state);
                card.UpdateFromState(state);
                reused++;
            }
            else
            {
                _orchestrator.DownloadStates.TryGetValue(presentation.Id, out var state);
                card = new PresentationCardViewModel(presentation, state);
            }

            StampStagedBanner(card);
            cards.Add(card);
        }

        var bindMs = sw.ElapsedMilliseconds;

        // When the ids keep their order the bound collection and _cardsById are left in place so
        // the view is not reset; the two are only ever replaced together, which keeps the map
        // matching the shown cards.
        var sameOrder = ContentCatalogProjector.SameIdOrder(Presentations, cards);
        if (!sameOrder)
        {
            Presentations = new ObservableCollection<PresentationCardViewModel>(cards);
            _cardsById = MapCardsById(cards);
        }

        // Folders are handled the same way: the bound collection is replaced only when the order
        // of _allFolders differs.
        var sameFolders = ContentCatalogProjector.SameFolderOrder(Folders, _allFolders);
        if (!sameFolders)
            Folders = new ObservableCollection<FolderEntity>(_allFolders);

        // Computed flags are raised only after both collections have settled.
        RefreshHasDownloadableContent();
        OnPropertyChanged(nameof(HasFolders));
        NotifyPresentationLayout();

        _logger.LogInformation(
            "ContentPerf ApplyFilters presentations={Count} reused={Reused} created={Created} sameOrder={SameOrder} bindMs={BindMs} totalMs={ElapsedMs}",
            cards.Count, reused, cards.Count - reused, sameOrder, bindMs, sw.ElapsedMilliseconds);

        // The result is built from both order checks, so callers can tell a structural change from
        // a data-only rebind.
        return ContentCatalogProjector.StructureChanged(sameOrder, sameFolders);
    }

    /// <summary>
    /// Indexer assignment means a duplicate id keeps the last card in list order instead of
    /// throwing.
    /// </summary>
    private static Dictionary<int, PresentationCardViewModel> MapCardsById(List<PresentationCardViewModel> cards)
    {
        var map = new Dictionary<int, PresentationCardViewModel>(cards.Count);
        foreach (var card in cards)
            map[card.Id] = card;
        return map;
    }

    /// <summary>
    /// Unhooks service events, cancels any running search and stops both timers; the overlay timer
    /// is also dropped so EnsureOverlayProgressTimer builds a new one later, while the debounce
    /// timer object is kept. Overlay tracking is cleared, so no card receives polled progress until
    /// a new download begins.
    /// </summary>
    public void Detach()
    {
        _orchestrator.StateChanged -= OnOrchestratorStateChanged;
        _dataService.RecentlyUpdatedCleared -= OnRecentlyUpdatedCleared;
        _searchCts?.Cancel();

        if (_searchDebounceTimer != null)
        {
            _searchDebounceTimer.Stop();
            _searchDebounceTimer.Tick -= SearchDebounce_Tick;
        }

        if (_overlayProgressTimer != null)
        {
            _overlayProgressTimer.Stop();
            _overlayProgressTimer.Tick -= OverlayProgressTimer_Tick;
            _overlayProgressTimer = null;
        }

        _overlayCards.Clear();
        _downloadOverlayIds.Clear();
    }

    /// <summary>
    /// Hooks the service events again that <see cref="Detach"/> removed, for a page that is shown
    /// again; each is removed first, so the first load does not add them twice.
    /// </summary>
    public void Attach()
    {
        _orchestrator.StateChanged -= OnOrchestratorStateChanged;
        _orchestrator.StateChanged += OnOrchestratorStateChanged;
        _dataService.RecentlyUpdatedCleared -= OnRecentlyUpdatedCleared;
        _dataService.RecentlyUpdatedCleared += OnRecentlyUpdatedCleared;
    }

    public static int ComputeGridColumns(double availableWidth)
    {
        // NaN, infinite, zero or negative widths give one column.
        if (double.IsNaN(availableWidth) || double.IsInfinity(availableWidth) || availableWidth <= 0)
            return 1;

        const double cardStride = 336;
        // Finds the largest n with n * 336 - GridCardGap no more than the width, so the last card
        // needs no trailing gap; any width whose sum with the gap is under 336 still yields one
        // column through Math.Max.
        return Math.Max(1, (int)((availableWidth + GridCardGap) / cardStride));
    }

    private void PublishLibraryItems()
    {
        // A blank folder name falls back to the literal Home title.
        var title = string.IsNullOrWhiteSpace(CurrentFolderName) ? "Home" : CurrentFolderName;
        LibraryItems = ContentGridScrollBuilder.Build(false, Folders, Presentations, title, !ShowPlaylistActions);
    }

    private void UpdateEmptyState(bool forcePublishScroll = true)
    {
        // _folderCatalog counts as well, so a scope that shows nothing while the catalog still has
        // folders is not treated as empty.
        HasData = Presentations.Count > 0 || Folders.Count > 0 || _folderCatalog.Count > 0;
        SyncIsEmpty();
        OnPropertyChanged(nameof(HasFolders));
        NotifyPresentationLayout();
        if (forcePublishScroll)
            PublishLibraryItems();
    }

    private void SyncIsEmpty()
    {
        // IsEmpty is a stored copy of the computed ShowEmptyHero, so both are refreshed together
        // here.
        IsEmpty = ShowEmptyHero;
        OnPropertyChanged(nameof(ShowEmptyHero));
        NotifyCatalogErrorLayout();
    }

    /// <summary>
    /// Queues the action on the view model's dispatcher; the returned Task completes once the
    /// action has run.
    /// </summary>
    private Task RunOnUIThreadAsync(Action action) =>
        _dispatcher.InvokeAsync(action).Task;


    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private ObservableCollection<PresentationCardViewModel> _presentations = [];

    /// <summary>
    /// Unfiltered source list read by ApplyFilters and by the download-all checks.
    /// </summary>
    private List<PresentationEntity> _allPresentations = [];

    /// <summary>
    /// Replaced only together with Presentations in ApplyFilters, so FindCardViewModel finds cards
    /// that are currently shown.
    /// </summary>
    private Dictionary<int, PresentationCardViewModel> _cardsById = [];

    [ObservableProperty]
    private ObservableCollection<FolderEntity> _folders = [];

    /// <summary>
    /// Source list copied into Folders when its order differs.
    /// </summary>
    private List<FolderEntity> _allFolders = [];

    [ObservableProperty]
    private ObservableCollection<FolderEntity> _breadcrumbs = [];

    [ObservableProperty]
    private int? _currentSpecialFolderId = ContentSpecialFolders.Home;

    [ObservableProperty]
    private bool _isGridView = true;

    [ObservableProperty]
    private ObservableCollection<object> _libraryItems = [];

    /// <summary>
    /// Ids and cards with a download overlay; the overlay timer keeps running while either of the
    /// two is non-empty.
    /// </summary>
    private readonly HashSet<int> _downloadOverlayIds = [];
    private readonly Dictionary<int, PresentationCardViewModel> _overlayCards = [];
    private readonly HashSet<int> _activeDownloadIds = [];

    [ObservableProperty]
    private string _bulkDownloadStatus = string.Empty;

    [ObservableProperty]
    private ObservableCollection<BulkDownloadItemViewModel> _bulkDownloadItems = [];

    private readonly HashSet<int> _stagedBannerIds = [];

    /// <summary>
    /// Allows a single holder at a time.
    /// </summary>
    private readonly SemaphoreSlim _playlistEditGate = new(1, 1);

    /// <summary>
    /// Counted by UpdateEmptyState when deciding HasData.
    /// </summary>
    private List<FolderEntity> _folderCatalog = [];

    private IReadOnlyList<int> _playlistPresentationOrder = PlaylistFolderIdentity.NoPresentationIds;

    [ObservableProperty]
    private ObservableCollection<ContentFolderTreeNode> _folderTreeRoots = [];

    [ObservableProperty]
    private bool _isFolderTreeOpen = true;

    private List<int> _activeResultPresentationIds = [];

    [RelayCommand]
    public async Task DownloadAllAsync()
    {
        // A bulk run already in progress makes the command a no-op.
        if (_orchestrator.IsBulkDownloading) return;
        ClearError();

        // The bulk rows and counters are reset on the UI thread before the orchestrator starts, so
        // they describe only this run.
        var toDownload = DownloadAllEligibility.Collect(_allPresentations);
        await RunOnUIThreadAsync(() =>
        {
            BulkDownloadItems.Clear();
            foreach (var presentation in toDownload)
                BulkDownloadItems.Add(new BulkDownloadItemViewModel { Id = presentation.Id, Name = presentation.Name });
            IsBulkDownloadComplete = false;
            BulkDownloadSuccessCount = 0;
            BulkDownloadFailureCount = 0;
        });
        await _orchestrator.DownloadAllAsync(toDownload);
    }

    [RelayCommand]
    public void CancelAllDownloads()
    {
        _orchestrator.CancelAll();
    }

    [RelayCommand]
    public async Task RetryFailedBulkDownloadsAsync()
    {
        // Failed items are captured as a list before the loop below changes their status.
        var failed = BulkDownloadItems.Where(i => i.IsFailed).ToList();
        await RunOnUIThreadAsync(() =>
        {
            foreach (var item in failed)
            {
                item.Status = BulkItemStatus.Pending;
                item.Progress = 0;
                item.ErrorMessage = null;
            }
            IsBulkDownloadComplete = false;
            BulkDownloadFailureCount = 0;
        });
        // We don't have the PresentationEntity rehydrated here; the orchestrator
        // already knows which presentations failed.
        await _orchestrator.RetryAllFailedAsync();
    }

    [RelayCommand]
    public void DismissBulkDownload()
    {
        // Only the panel flags are cleared; BulkDownloadItems stays until the next
        // DownloadAllAsync resets it.
        IsBulkDownloading = false;
        IsBulkDownloadComplete = false;
    }

    // AllowConcurrentExecutions so the user can kick off downloads for many rows
    // while earlier downloads are still running.
    [RelayCommand(AllowConcurrentExecutions = true)]
    public async Task DownloadPresentationAsync(PresentationEntity presentation)
    {
        if (presentation == null) return;
        // Presentations without a content pack go to the open service and never enter the
        // orchestrator or the overlay.
        if (!UrlPresentation.HasContentPack(presentation))
        {
            await _openService.OpenOrDownloadAsync(presentation, OwnerWindow);
            return;
        }

        // Pressing the card's download button again while it downloads cancels that download.
        if (_orchestrator.IsInProgress(presentation.Id))
        {
            CancelPresentationDownload(presentation);
            return;
        }
        ClearError();

        _logger.LogInformation("Download requested presentation {Id} ({Name}) installed={Installed}",
            presentation.Id, presentation.Name, presentation.Installed);

        // began records that the overlay was shown, so ApplyInstallChrome runs in finally even
        // when the download throws, but not when BeginDownloadChrome itself failed; the exception
        // still reaches the caller.
        var began = false;
        try
        {
            await RunOnUIThreadAsync(() => BeginDownloadChrome(presentation));
            began = true;

            // Yield one render pass so the card's download state paints
            // before any of the download work runs.
            await _dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render);

            await _orchestrator.DownloadPresentationAsync(presentation);
        }
        finally
        {
            if (began)
                await RunOnUIThreadAsync(() => ApplyInstallChrome(presentation));
        }
    }

    /// <summary>
    /// Registers the id for overlay polling and marks each matching card as started. A tapped card
    /// is stored first so TryAdd keeps it, and it is not marked twice; for example a tapped card
    /// plus one other card with the same id logs cards=2.
    /// </summary>
    private void BeginDownloadChrome(PresentationEntity presentation, PresentationCardViewModel? tapped = null)
    {
        _downloadOverlayIds.Add(presentation.Id);
        var n = 0;
        if (tapped != null)
        {
            _overlayCards[presentation.Id] = tapped;
            tapped.MarkDownloadStarted();
            n++;
        }

        foreach (var card in CardsWithId(presentation.Id))
        {
            _overlayCards.TryAdd(card.Id, card);
            if (!ReferenceEquals(card, tapped))
            {
                card.MarkDownloadStarted();
                n++;
            }
        }

        // Started after the cards are registered so the first tick has something to poll.
        EnsureOverlayProgressTimer();

        _logger.LogInformation("Download overlay shown presentation {Id} ({Name}) cards={Cards}",
            presentation.Id, presentation.Name, n);
    }

    /// <summary>
    /// Only one timer exists at a time; it is created on the calling thread's dispatcher, the UI
    /// thread when reached through RunOnUIThreadAsync, and ticks every 250 ms.
    /// </summary>
    private void EnsureOverlayProgressTimer()
    {
        if (_overlayProgressTimer != null)
            return;
        _overlayProgressTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        _overlayProgressTimer.Tick += OverlayProgressTimer_Tick;
        _overlayProgressTimer.Start();
    }

    private void OverlayProgressTimer_Tick(object? sender, EventArgs e)
    {
        // With nothing tracked the timer stops, unhooks and clears itself, and the next
        // BeginDownloadChrome creates a fresh one.
        if (_downloadOverlayIds.Count == 0 && _overlayCards.Count == 0)
        {
            _overlayProgressTimer?.Stop();
            if (_overlayProgressTimer != null)
                _overlayProgressTimer.Tick -= OverlayProgressTimer_Tick;
            _overlayProgressTimer = null;
            return;
        }

        // Each overlay card is updated from state polled from the orchestrator on every tick.
        foreach (var (id, card) in _overlayCards)
        {
            var state = _orchestrator.GetState(id);
            card.UpdateFromState(state);
        }

        DrainPromotedPacks();

        // Also runs while cards are still stamped, so earlier stamps are revisited after the
        // orchestrator has no active banners.
        if (_orchestrator.StagedUpdates.HasActiveBanners || _stagedBannerIds.Count > 0)
            ApplyStagedBanners();
    }

    public IReadOnlyDictionary<int, PresentationDownloadState> DownloadStates => _orchestrator.DownloadStates;

    /// <summary>
    /// Null when the id has no card in the current filtered list.
    /// </summary>
    private PresentationCardViewModel? FindCardViewModel(int id) =>
        _cardsById.TryGetValue(id, out var c) ? c : null;
}
