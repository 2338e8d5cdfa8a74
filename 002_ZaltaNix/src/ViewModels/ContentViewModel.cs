/*
 * Presentation list commands and catalog-error handling. The commands cover selecting,
 * bookmarking, opening (with a download overlay), presenting the open playlist, sharing, exporting
 * and showing details. Each open path runs through PresentationOpenService.OpenOrDownloadAsync,
 * wrapped in BeginDownloadChrome and ApplyInstallChrome when the item is not ready to open.
 * Catalog failures choose between no error display, a full-page error and an inline info bar from
 * IsLoading, HasError and HasData. RefreshCatalogFromUserAsync clears the error, raises either
 * IsLoading or IsRefreshing, runs the sync and drops those flags on the UI thread.
 */
using System.IO;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Wpf.Ui.Controls;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

/// <summary>
/// Main content list: exactly three UI layouts (full page / loading / data), chosen in one place.
/// </summary>
public sealed partial class ContentViewModel : BaseViewModel
{
    /// <summary>
    /// Raised only around writes to CatalogErrorInfoBarOpen in ClearCatalogError and
    /// OpenInlineCatalogErrorBarIfNeeded, and lowered right after, so those closes can be told
    /// apart from a real open.
    /// </summary>
    private bool _suppressCatalogBarPulse;

    /// <summary>
    /// Open state of the inline error bar; it is forced to false whenever ShowCatalogErrorInfoBar
    /// is false.
    /// </summary>
    [ObservableProperty]
    private bool _catalogErrorInfoBarOpen;

    private readonly PresentationDataService _dataService;
    private readonly IPresentationDownloadService _downloadService;
    private readonly PresentationDownloadOrchestrator _orchestrator;
    private readonly PresentationOpenService _openService;
    private readonly SearchService _searchService;
    private readonly PresentationRemoteSearchService _remoteSearch;
    private readonly SearchAnalyticsService _searchAnalytics;
    private readonly ISettingsService _settings;
    private readonly IPresentationExportService _export;
    private readonly ITransientSuccessFeedback _successFeedback;
    private readonly IAppDialogs _dialogs;
    private readonly IAuthenticationService _auth;
    private readonly TeamSwitchService _teamSwitch;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<ContentViewModel> _logger;
    private readonly Dispatcher _dispatcher;

    private bool _awaitingTeamCatalogPaint;

    private CancellationTokenSource? _searchCts;
    private int _searchGeneration;
    private string? _activeSearchEventUuid;
    private string? _activeSearchQuery;
    private DispatcherTimer? _searchDebounceTimer;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private bool _isBackgroundCatalogSyncing;

    [ObservableProperty]
    private bool _isSearching;

    [ObservableProperty]
    private bool _hasSearchQuery;

    [ObservableProperty]
    private bool _noSearchResults;

    /// <summary>
    /// Default label before any folder is chosen.
    /// </summary>
    [ObservableProperty]
    private string _currentFolderName = "All Presentations";

    [ObservableProperty]
    private FolderEntity? _currentFolder;

    [ObservableProperty]
    private PresentationEntity? _selectedPresentation;

    [RelayCommand]
    public void SelectPresentation(PresentationEntity presentation)
    {
        SelectedPresentation = presentation;
    }

    /// <summary>Toggles a presentation's local bookmark flag.</summary>
    [RelayCommand]
    public async Task ToggleBookmarkAsync(PresentationEntity presentation)
    {
        try
        {
            // A false result means the flag was not stored, so only the error is shown and nothing
            // is reloaded.
            if (!await _dataService.ToggleBookmarkAsync(presentation))
            {
                SetError("Failed to bookmark presentation. Please try again.");
                return;
            }

            // In the Favorites view the toggle changes which items belong in the list, so the
            // whole list is reloaded instead of one card being patched.
            if (CurrentSpecialFolderId == ContentSpecialFolders.Favorites)
            {
                await ReloadFromDbAsync();
                return;
            }

            // Elsewhere the tree is rebuilt, and only the matching card refreshes on the UI
            // thread; the null-conditional call makes a card that is not shown a no-op.
            await RebuildFolderTreeAsync();
            await RunOnUIThreadAsync(() => FindCardViewModel(presentation.Id)?.RefreshBookmarkProperties());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error toggling bookmark for presentation {PresentationId}", presentation.Id);
            SetError("Failed to bookmark presentation. Please try again.");
        }
    }

    public const double GridCardWidth = 320;
    public const double GridCardGap = 16;

    [ObservableProperty]
    private bool _hasData;

    [ObservableProperty]
    private bool _isEmpty;

    private DispatcherTimer? _overlayProgressTimer;

    [ObservableProperty]
    private bool _isBulkDownloading;

    [ObservableProperty]
    private double _bulkDownloadProgress;

    [ObservableProperty]
    private bool _isBulkDownloadComplete;

    [ObservableProperty]
    private int _bulkDownloadSuccessCount;

    [ObservableProperty]
    private int _bulkDownloadFailureCount;

    [ObservableProperty]
    private DownloadFailure? _lastDownloadFailure;

    private bool _hasDownloadableContent;

    private readonly PlaylistEditor _playlistEditor;
    private readonly PlaylistSyncService _playlistSync;
    private int _playlistEditDepth;
    private bool _playlistsEnabled;
    private bool _syncingTreeSelection;
    /// <summary>
    /// Non-null only while a playlist is the open folder; PresentPlaylistAsync and
    /// PlaylistForCardOpen both depend on it.
    /// </summary>
    private int? _currentPlaylistLocalId;
    private string? _currentPlaylistUuid;
    private bool _currentPlaylistIsPersonal;
    private string? _currentPlaylistName;
    private PlaylistLibrary? _lastPlaylistLibrary;
    private PlaylistFolderLeaf? _pendingPlaylistLeaf;
    private bool _pendingPlaylistRoot;
    private bool _playlistLibraryCurrent;

    /// <summary>
    /// Prefers the first active window in Application.Windows, falls back to MainWindow, and is
    /// null when there is no Application.
    /// </summary>
    private static Window? OwnerWindow
    {
        get
        {
            var app = Application.Current;
            if (app == null)
            {
                return null;
            }

            foreach (Window window in app.Windows)
            {
                if (window.IsActive)
                {
                    return window;
                }
            }

            return app.MainWindow;
        }
    }

    /// <summary>
    /// Concurrent runs are allowed, so another card can be opened while an earlier open or download
    /// is still in progress.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    public async Task OpenPresentationAsync(PresentationCardViewModel? card)
    {
        if (card == null)
        {
            return;
        }

        // Video files open straight into the player — no install overlay.
        bool showOverlay = !PresentationTypeHelper.IsReadyToOpen(card.Presentation);
        try
        {
            // Cache the query so a fast open gets search analytics; deliberately NOT awaited —
            // the POST must never delay the downloads a tap should trigger.
            RecordOpenFromSearch(card.Id);

            if (showOverlay)
            {
                await RunOnUIThreadAsync(() => BeginDownloadChrome(card.Presentation, card));
                // Awaiting an empty callback at Render priority lets queued work at that priority
                // run first, so the overlay can be drawn before the possibly long open call
                // starts.
                await _dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render);
            }

            // A playlist session is attached only when PlaylistForCardOpen finds an open playlist
            // and no active search.
            await _openService.OpenOrDownloadAsync(
                card.Presentation,
                OwnerWindow,
                playlist: PlaylistForCardOpen(card.Id));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Open presentation {PresentationId} failed", card.Id);
            SetError($"Could not open content: {ex.Message}");
        }
        finally
        {
            // Runs whether the open succeeded or threw, so the card never stays in its download
            // look.
            if (showOverlay)
            {
                await RunOnUIThreadAsync(() => ApplyInstallChrome(card.Presentation));
            }
        }
    }

    /// <summary>
    /// Presents the open playlist at item 0 (playlist mode spec P14) — one media engine ever:
    /// this goes through the same <see cref="PresentationOpenService.OpenOrDownloadAsync"/> a card
    /// tap uses, with a playlist session attached. Transitions between consecutive items play the
    /// OWNING playlist's per-item effect; a card's direct double-click opens with none (no session).
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecutePresentPlaylist))]
    private async Task PresentPlaylistAsync()
    {
        // Needs an open playlist with at least one ordered item; otherwise the command does
        // nothing.
        if (_currentPlaylistLocalId is not { } localId || _playlistPresentationOrder.Count == 0)
        {
            return;
        }

        int firstId = _playlistPresentationOrder[0];
        // Session may return null, and then nothing is opened.
        var playback = PlaylistPlayback.Session(localId, _playlistPresentationOrder, firstId);
        if (playback == null)
        {
            return;
        }

        PresentationEntity? first = null;
        // Scans the loaded list first and goes to the database only when the first item is not
        // loaded.
        for (int i = 0; i < _allPresentations.Count; i++)
        {
            if (_allPresentations[i].Id == firstId)
            {
                first = _allPresentations[i];
                break;
            }
        }
        first ??= await _dataService.GetPresentationByIdAsync(firstId);
        if (first == null)
        {
            return;
        }

        bool showOverlay = !PresentationTypeHelper.IsReadyToOpen(first);
        try
        {
            if (showOverlay)
            {
                // FindCardViewModel can return null when the first item has no visible card, and
                // that null is passed on as is.
                await RunOnUIThreadAsync(() => BeginDownloadChrome(first, FindCardViewModel(first.Id)));
            }

            await _openService.OpenOrDownloadAsync(first, OwnerWindow, playlist: playback);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Present playlist {LocalId} failed", localId);
            SetError($"Could not present playlist: {ex.Message}");
        }
        finally
        {
            if (showOverlay)
            {
                await RunOnUIThreadAsync(() => ApplyInstallChrome(first));
            }
        }
    }

    private bool CanExecutePresentPlaylist() => CanPresentPlaylist;

    /// <summary>
    /// The playlist session a card open runs in (playlist mode spec P14): only while the open
    /// folder is a real playlist and no search is active (a search refreshes this page to
    /// cross-folder results — then the card belongs to no playlist press). Transitions between
    /// consecutive playlist items use the playlist's per-item effect; a direct card double-click
    /// opens with none (continuous cross-source playback of playlist A+B is explicitly future).
    /// </summary>
    private PlaylistPlayback? PlaylistForCardOpen(int presentationId)
        => !HasSearchQuery && _currentPlaylistLocalId is { } localId
            ? PlaylistPlayback.Session(localId, _playlistPresentationOrder, presentationId)
            : null;

    [RelayCommand]
    public async Task SharePresentationAsync(PresentationEntity? presentation)
    {
        if (presentation == null)
        {
            return;
        }

        try
        {
            var window = OwnerWindow;
            var menu = await PresentationShareHelper.BuildShareMenuAsync(presentation, window);
            // An empty menu means there is nothing to offer, so no popup appears.
            if (menu.Items.Count == 0)
            {
                return;
            }

            if (window != null)
            {
                // The menu is anchored to the owner window only when one exists; either way it
                // opens at the mouse pointer.
                menu.PlacementTarget = window;
            }

            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            menu.IsOpen = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Share menu failed for presentation {PresentationId}", presentation.Id);
            SetError($"Could not open share menu: {ex.Message}");
        }
    }

    [RelayCommand]
    public async Task ExportPresentationAsync(PresentationEntity? presentation)
    {
        if (presentation == null)
        {
            return;
        }

        try
        {
            var result = await _export.ExportAsync(presentation, OwnerWindow);
            switch (result.Kind)
            {
                case PresentationExportKind.Saved:
                    // For example, a Path of C:\Out\deck.pptx shows deck.pptx, and an empty Path
                    // falls back to the presentation's name.
                    string fileName = string.IsNullOrEmpty(result.Path)
                        ? presentation.Name
                        : Path.GetFileName(result.Path);
                    _successFeedback.ShowSuccess(fileName, "Saved");
                    break;
                // Any kind not listed in this switch shows no feedback.
                case PresentationExportKind.MissingFile:
                    await _dialogs.AlertAsync("Save a copy", "The file is not on this computer.");
                    break;
                case PresentationExportKind.Failed:
                    await _dialogs.AlertAsync("Save a copy", "The file could not be saved.");
                    break;
            }
        }
        catch (Exception ex)
        {
            // A thrown exception is reported with the same dialog text as a Failed result.
            _logger.LogError(ex, "Export failed for presentation {PresentationId}", presentation.Id);
            await _dialogs.AlertAsync("Save a copy", "The file could not be saved.");
        }
    }

    /// <summary>Library info dialog (see <see cref="Views.Content.PresentationDetailDialog"/>).</summary>
    [RelayCommand]
    public async Task ShowPresentationInfoAsync(PresentationCardViewModel? card)
    {
        if (card == null)
        {
            return;
        }

        try
        {
            var owner = OwnerWindow;
            var dialog = new Views.Content.PresentationDetailDialog(card, this)
            {
                Owner = owner
            };
            // Only a true result goes on to open; false or null from closing the dialog ends the
            // command.
            if (dialog.ShowDialog() == true)
            {
                RecordOpenFromSearch(card.Id);

                bool showOverlay = !PresentationTypeHelper.IsReadyToOpen(card.Presentation);
                if (showOverlay)
                {
                    // These chrome calls are made directly, not through RunOnUIThreadAsync,
                    // because they follow the modal ShowDialog on the thread that showed it.
                    BeginDownloadChrome(card.Presentation, card);
                    await _dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render);
                }

                try
                {
                    // Opened from the dialog with no playlist session, even when a playlist folder
                    // is open.
                    await _openService.OpenOrDownloadAsync(card.Presentation, owner, playlist: null);
                }
                finally
                {
                    if (showOverlay)
                    {
                        ApplyInstallChrome(card.Presentation);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Show info failed for presentation {PresentationId}", card.Id);
            SetError($"Could not show details: {ex.Message}");
        }
    }

    /// <summary>
    /// While loading, no error layout is shown; otherwise Resolve picks the layout from the error
    /// and data flags.
    /// </summary>
    private ContentCatalogErrorCopy.Layout CatalogErrorLayout =>
        IsLoading ? ContentCatalogErrorCopy.Layout.None : ContentCatalogErrorCopy.Resolve(HasError, HasData);

    public bool ShowCatalogErrorFullPage => CatalogErrorLayout == ContentCatalogErrorCopy.Layout.FullPage;

    public bool ShowCatalogErrorInfoBar => CatalogErrorLayout == ContentCatalogErrorCopy.Layout.InlineBanner;

    /// <summary>
    /// Reporting a problem is offered only when an API token is configured.
    /// </summary>
    public bool CanReportCatalogProblem => _settings.HasApiToken;

    /// <summary>
    /// Both properties are computed and raise no change events of their own, so this pushes both
    /// whenever their inputs change.
    /// </summary>
    private void NotifyCatalogErrorLayout()
    {
        OnPropertyChanged(nameof(ShowCatalogErrorFullPage));
        OnPropertyChanged(nameof(ShowCatalogErrorInfoBar));
    }

    private void ApplyCatalogFailure(Exception exception)
    {
        // The exception is turned into user-facing text before it is stored as the error.
        ApplyCatalogCopy(UserFacingNetworkMessage.ForCatalogFailure(exception));
    }

    /// <summary>Opens the flat bar for a failure that arrives while content stays visible.</summary>
    private void ApplyCatalogCopy(string copy)
    {
        SetError(copy);
        // Run after SetError so the empty state reflects the new error state.
        SyncIsEmpty();
        OpenInlineCatalogErrorBarIfNeeded();
    }

    private void ClearCatalogError()
    {
        // Nothing is shown, so the return skips the extra SyncIsEmpty.
        if (!HasError && !CatalogErrorInfoBarOpen)
        {
            return;
        }

        // Held across both writes and reset in finally, so the flag cannot stay raised if a
        // handler throws.
        _suppressCatalogBarPulse = true;
        try
        {
            ClearError();
            CatalogErrorInfoBarOpen = false;
        }
        finally
        {
            _suppressCatalogBarPulse = false;
        }

        SyncIsEmpty();
    }

    private void OpenInlineCatalogErrorBarIfNeeded()
    {
        // For the full-page layout or no layout, the bar is closed rather than left showing under
        // it.
        if (!ShowCatalogErrorInfoBar)
        {
            CatalogErrorInfoBarOpen = false;
            return;
        }

        // An already open bar is closed and reopened, so a repeated failure gives a fresh open
        // transition; the suppress flag marks that close.
        if (CatalogErrorInfoBarOpen)
        {
            _suppressCatalogBarPulse = true;
            CatalogErrorInfoBarOpen = false;
            _suppressCatalogBarPulse = false;
        }

        CatalogErrorInfoBarOpen = true;
    }

    /// <summary>
    /// Both the refresh and retry commands share one guarded path.
    /// </summary>
    [RelayCommand]
    public Task RefreshDataAsync() => RefreshCatalogFromUserAsync();

    [RelayCommand]
    private Task RetryCatalogFetchAsync() => RefreshCatalogFromUserAsync();

    [RelayCommand]
    private void DismissCatalogError() => ClearCatalogError();

    private async Task RefreshCatalogFromUserAsync()
    {
        // Ignores a second request while a refresh or full load is still running.
        if (IsRefreshing || IsLoading)
        {
            return;
        }

        // With no data the full-page loading state is used; with data, IsRefreshing is used so the
        // list stays visible.
        bool holdFullPage = !HasData;

        // The error is cleared first, so a retry does not show a stale error next to the loading
        // state.
        ClearCatalogError();
        if (holdFullPage)
        {
            IsLoading = true;
        }
        else
        {
            IsRefreshing = true;
        }

        try
        {
            // With ConfigureAwait(false) the continuation may run off the UI thread, which is why
            // the flags are reset through RunOnUIThreadAsync.
            await RunCatalogSyncAsync(raiseSyncStarted: true, userInitiated: true).ConfigureAwait(false);
        }
        finally
        {
            await RunOnUIThreadAsync(() =>
            {
                IsRefreshing = false;
                // IsLoading is cleared only when this call set it, leaving a load started
                // elsewhere untouched.
                if (holdFullPage)
                {
                    IsLoading = false;
                }
            }).ConfigureAwait(false);
        }
    }
}
