/*
 * Keeps presentation cards and the library list in step with the download orchestrator, and drives
 * folder, special-folder, deep-link and playlist navigation. The commands call the orchestrator or
 * the data service, then refresh every card for the same id through CardsWithId, which merges the
 * id index with the visible Presentations collection without yielding a card twice.
 * OnOrchestratorStateChanged is the central sync point: it copies bulk progress, drains promoted
 * packs, and reconciles staged banners and download overlays by comparing the current ids with the
 * sets remembered from the previous call. Navigation methods set CurrentFolder,
 * CurrentSpecialFolderId and the playlist leaf before calling LoadCurrentScopeAsync. On the
 * playlist path, a pending root or leaf is handed to the next scope load through two fields that
 * are reset once that load ends.
 */
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public sealed partial class ContentViewModel : BaseViewModel
{
    /// <summary>
    /// Copies the install fields from source onto every library entry and card entity with the same
    /// id, then re-reads the orchestrator state for each card; n counts the refreshed cards only
    /// for the log line.
    /// </summary>
    private void ApplyInstallChrome(PresentationEntity source)
    {
        foreach (var listed in _allPresentations.Where(p => p.Id == source.Id))
            CopyInstallFields(listed, source);

        var cards = CardsWithId(source.Id);
        var n = 0;
        foreach (var card in cards)
        {
            // A card may already hold source itself, in which case copying its fields onto itself
            // would change nothing.
            if (!ReferenceEquals(card.Presentation, source))
                CopyInstallFields(card.Presentation, source);
            card.UpdateFromState(_orchestrator.GetState(source.Id));
            card.RefreshDownloadLifecycleProperties();
            n++;
        }

        // Runs once, after every card has been updated, rather than once per card.
        RefreshHasDownloadableContent();
        _logger.LogInformation(
            "Download chrome presentation {Id} installed={Installed} cardsRefreshed={Cards}",
            source.Id, source.Installed, n);
    }

    [RelayCommand]
    public async Task RetryDownloadAsync(PresentationEntity? presentation)
    {
        // Only the view-model copy is cleared here; the next OnOrchestratorStateChanged copies the
        // orchestrator's own LastDownloadFailure back into it.
        LastDownloadFailure = null;
        // A null argument means retry the most recent failure the orchestrator recorded; if there
        // is none, nothing is retried.
        if (presentation is null)
        {
            if (_orchestrator.LastDownloadFailure is not null)
                await _orchestrator.RetryFailedDownloadAsync(_orchestrator.LastDownloadFailure.PresentationId);
            return;
        }

        await _orchestrator.RetryFailedDownloadAsync(presentation.Id);
    }

    [RelayCommand]
    public async Task RetryAllFailedAsync()
    {
        LastDownloadFailure = null;
        await _orchestrator.RetryAllFailedAsync();
    }

    [RelayCommand]
    public void CancelPresentationDownload(PresentationEntity? presentation)
    {
        if (presentation is null)
            return;

        // The cards are reset directly below, so the id is dropped from _downloadOverlayIds to
        // keep the next state change from resetting them a second time.
        _orchestrator.CancelDownload(presentation.Id);
        _downloadOverlayIds.Remove(presentation.Id);
        _overlayCards.Remove(presentation.Id);
        foreach (var card in CardsWithId(presentation.Id))
        {
            // A null state is also what OnOrchestratorStateChanged passes for ids that have left
            // the download states.
            card.UpdateFromState(null);
            card.RefreshDownloadLifecycleProperties();
        }
    }

    [RelayCommand]
    public void StartStagedPresentationUpdate(PresentationEntity? presentation)
    {
        if (presentation is null)
            return;

        // The optimistic banner, showing updating at zero progress, is set only when the id is
        // neither downloading nor already updating, so a banner that is already in progress keeps
        // its progress.
        if (!_orchestrator.DownloadStates.ContainsKey(presentation.Id)
            && !_orchestrator.StagedUpdates.IsUpdating(presentation.Id))
        {
            foreach (var card in CardsWithId(presentation.Id))
                card.UpdateStagedUpdate(pending: false, updating: true, progressFraction: 0);
        }

        _orchestrator.StartStagedPresentationUpdate(presentation.Id);
    }

    [RelayCommand]
    public void CancelStagedPresentationUpdate(PresentationEntity? presentation)
    {
        if (presentation is null)
            return;

        // After a cancel, the cards show the update as pending again rather than hiding the
        // banner.
        _orchestrator.CancelStagedPresentationUpdate(presentation.Id);
        foreach (var card in CardsWithId(presentation.Id))
            card.UpdateStagedUpdate(pending: true, updating: false, progressFraction: 0);
    }

    [RelayCommand]
    public async Task UninstallPresentationAsync(PresentationEntity? presentation)
    {
        if (presentation is null)
            return;

        // The id is captured once so that the catch block and the UI callbacks use it even if the
        // entity changes.
        var presentationId = presentation.Id;
        string? deleteWarning = null;
        try
        {
            // Files are removed before any flag is reset; a partial delete produces a warning text
            // but does not stop the uninstall.
            deleteWarning = TryDeleteLocalPackage(presentation);

            // The passed entity and each library entry with the same id are reset separately,
            // since they may be distinct objects.
            MarkEntityUninstalled(presentation);
            foreach (var listed in _allPresentations.Where(p => p.Id == presentationId))
                MarkEntityUninstalled(listed);

            // Orchestrator state is cleared only after this call succeeds; if it throws, the catch
            // still refreshes the cards, which then mark their own entities uninstalled in memory.
            await _dataService.SetPresentationInstalledAsync(presentationId, false);
            _orchestrator.ClearPresentationState(presentationId);
            _logger.LogInformation(
                "Uninstall presentation {Id} ({Name}) persisted Installed=false filesReset=true folderDelete={FolderDelete}",
                presentationId,
                presentation.Name,
                deleteWarning is null ? "ok" : "partial");
            // The card refresh and any delete warning are routed through RunOnUIThreadAsync
            // because the awaits above may not resume on the UI thread.
            await RunOnUIThreadAsync(() =>
            {
                RefreshUninstalledCards(presentationId);
                RefreshHasDownloadableContent();
                if (deleteWarning is not null)
                    SetError(deleteWarning);
            });
        }
        catch (Exception ex)
        {
            // Any failure, including the persistence call, is logged and shown with a generic
            // message, and the cards are still refreshed so they match the in-memory entities.
            _logger.LogError(ex, "Error uninstalling presentation {Id}", presentationId);
            SetError("Failed to remove presentation. Please try again.");
            await RunOnUIThreadAsync(() =>
            {
                RefreshUninstalledCards(presentationId);
                RefreshHasDownloadableContent();
            });
        }
    }

    // Remove every known package folder for this presentation. Best effort: a file in use, or a
    // missing path, must not block the library from dropping the entry. Returns a user-facing note
    // when a folder could not be removed.
    private string? TryDeleteLocalPackage(PresentationEntity presentation)
    {
        // Each failure overwrites this field, so it holds the latest one; only whether it is set
        // decides the return value.
        Exception? firstDeleteError = null;
        foreach (var folderKey in PackageFolderKeys(presentation))
        {
            // Each key maps to LocalFolder/presentations/<key>; a folder that does not exist is
            // simply skipped.
            var dir = Path.Combine(ZaltaNixPaths.LocalFolder, "presentations", folderKey);
            if (Directory.Exists(dir))
            {
                try
                {
                    Directory.Delete(dir, recursive: true);
                }
                catch (Exception ex)
                {
                    firstDeleteError = ex;
                    _logger.LogWarning(ex, "Could not delete package folder {Dir} for presentation {Id}", dir, presentation.Id);
                }
            }

            // The staging entry is removed for every key, whether or not a folder existed or could
            // be deleted.
            PresentationUpdateStaging.RemoveStaging(folderKey, null);
        }

        return firstDeleteError is null
            ? null
            : "Removed from the library, but some files could not be deleted. Close the presentation if it is open, then try again.";
    }

    // A package folder may be keyed by the code or by the id; cover both.
    private static IEnumerable<string> PackageFolderKeys(PresentationEntity presentation)
    {
        // With Code "ABC" and Id 42, the keys are PackKey("ABC", 42) and then "42"; with a blank
        // code, only "42" is yielded.
        if (!string.IsNullOrWhiteSpace(presentation.Code))
            yield return PresentationUpdateStaging.PackKey(presentation.Code, presentation.Id);
        yield return presentation.Id.ToString();
    }

    // Reset the install state so the library lists this as available again.
    private static void MarkEntityUninstalled(PresentationEntity entity)
    {
        entity.Installed = false;
        entity.Status = "Available";
        entity.FilesHash = null;
        entity.RecentlyUpdated = false;
    }

    /// <summary>
    /// Each card's own entity is reset as well, because card.Presentation may be a different object
    /// from the library entries.
    /// </summary>
    private void RefreshUninstalledCards(int presentationId)
    {
        foreach (var card in CardsWithId(presentationId))
        {
            MarkEntityUninstalled(card.Presentation);
            card.UpdateFromState(_orchestrator.GetState(presentationId));
            card.RefreshDownloadLifecycleProperties();
        }
    }

    private void OnRecentlyUpdatedCleared(object? sender, int presentationId)
    {
        // May be raised off the UI thread; mutate card state on the UI thread.
        if (_dispatcher.CheckAccess())
        {
            ApplyRecentlyUpdatedCleared(presentationId);
            return;
        }

        // BeginInvoke queues the update without waiting, so the thread that raised the event is
        // not blocked.
        _dispatcher.BeginInvoke(() => ApplyRecentlyUpdatedCleared(presentationId));
    }

    private void ApplyRecentlyUpdatedCleared(int presentationId)
    {
        // Both the cards and the library copies are cleared so that the two agree.
        foreach (var card in CardsWithId(presentationId))
            card.ApplyRecentlyUpdated(false);

        foreach (var listed in _allPresentations.Where(p => p.Id == presentationId))
            listed.RecentlyUpdated = false;
    }

    /// <summary>
    /// The indexed card is yielded first, then any matching cards in Presentations; the HashSet
    /// stops a card that is both indexed and visible from appearing twice. Because the method is an
    /// iterator, the lookup runs again on each enumeration.
    /// </summary>
    private IEnumerable<PresentationCardViewModel> CardsWithId(int presentationId)
    {
        var seen = new HashSet<PresentationCardViewModel>();
        if (_cardsById.TryGetValue(presentationId, out var indexed) && seen.Add(indexed))
            yield return indexed;

        foreach (var card in Presentations.Where(p => p.Id == presentationId))
        {
            if (seen.Add(card))
                yield return card;
        }
    }

    private void StampStagedBanner(PresentationCardViewModel card)
    {
        var staged = _orchestrator.StagedUpdates;
        // Copies the pending flag, updating flag and progress for this card's id from the
        // staged-update tracker in one call.
        card.UpdateStagedUpdate(staged.IsPending(card.Id), staged.IsUpdating(card.Id), staged.GetProgress(card.Id));
    }

    /// <summary>
    /// Unlike MarkEntityUninstalled, this also carries RemoteFilesHash across.
    /// </summary>
    private static void CopyInstallFields(PresentationEntity target, PresentationEntity source)
    {
        target.Installed = source.Installed;
        target.Status = source.Status;
        target.FilesHash = source.FilesHash;
        target.RemoteFilesHash = source.RemoteFilesHash;
        target.RecentlyUpdated = source.RecentlyUpdated;
    }

    private void DrainPromotedPacks()
    {
        var staged = _orchestrator.StagedUpdates;
        // The loop runs until the promoted queue is empty, and each promoted entity goes through
        // ApplyInstallChrome.
        while (staged.TryDequeuePromoted(out var promoted))
            ApplyInstallChrome(promoted);
    }

    /// <summary>
    /// Example: if the last call showed banners for {3, 5} and now {5, 7} are active, the cards for
    /// 3 are reset, the cards for 5 and 7 get fresh values, and the remembered set becomes {5, 7}.
    /// </summary>
    private void ApplyStagedBanners()
    {
        var staged = _orchestrator.StagedUpdates;
        var banners = staged.BannerPresentationIds;

        // This first pass resets only the ids that were shown last time but are no longer in the
        // tracker's banner list.
        foreach (var presentationId in _stagedBannerIds)
        {
            if (banners.Contains(presentationId))
                continue;

            foreach (var card in CardsWithId(presentationId))
                card.UpdateStagedUpdate(pending: false, updating: false, progressFraction: 0);
        }

        foreach (var presentationId in banners)
        {
            foreach (var card in CardsWithId(presentationId))
                card.UpdateStagedUpdate(staged.IsPending(presentationId), staged.IsUpdating(presentationId), staged.GetProgress(presentationId));
        }

        // The remembered set is replaced with the current ids so that the next call knows which
        // banners to clear.
        _stagedBannerIds.Clear();
        foreach (var presentationId in banners)
            _stagedBannerIds.Add(presentationId);
    }

    [RelayCommand]
    public void ClearDownloadFailure()
    {
        LastDownloadFailure = null;
        // Both copies are cleared; otherwise the next state change would restore the failure from
        // the orchestrator.
        _orchestrator.ClearDownloadFailure();
    }

    private void OnOrchestratorStateChanged(object? sender, EventArgs e)
    {
        IsBulkDownloading = _orchestrator.IsBulkDownloading;
        BulkDownloadProgress = _orchestrator.AggregateProgress;
        LastDownloadFailure = _orchestrator.LastDownloadFailure;

        var states = _orchestrator.DownloadStates;
        var activeCount = states.Values.Count(state => state.IsDownloading);
        // Example: two active downloads give "2 downloading…", and zero gives an empty string; the
        // property is assigned only when the text differs.
        var status = activeCount > 0 ? $"{activeCount} downloading…" : string.Empty;
        if (BulkDownloadStatus != status)
            BulkDownloadStatus = status;

        DrainPromotedPacks();

        // This also runs when no banner is active but some were shown last time, so those cards
        // are cleared once; after that the remembered set is empty and the call is skipped.
        if (_orchestrator.StagedUpdates.HasActiveBanners || _stagedBannerIds.Count > 0)
            ApplyStagedBanners();

        // Update individual download item progress
        if (BulkDownloadItems.Count > 0)
        {
            foreach (var item in BulkDownloadItems)
            {
                // Items with no entry in the download states keep their previous progress and
                // status.
                if (states.TryGetValue(item.Id, out var state) && state is not null)
                {
                    // The installed flag is taken from the card if one exists, otherwise from the
                    // library entry with the same id.
                    var installed = FindCardViewModel(item.Id)?.Installed == true
                        || _allPresentations.Find(p => p.Id == item.Id)?.Installed == true;
                    // The precedence is downloading, then failed, then completed, then pending.
                    // Example: a state that is not downloading and has no error category becomes
                    // Completed if installed, otherwise Pending.
                    var itemStatus = state.IsDownloading
                        ? BulkItemStatus.Downloading
                        : state.ErrorCategory is not null
                            ? BulkItemStatus.Failed
                            : installed
                                ? BulkItemStatus.Completed
                                : BulkItemStatus.Pending;

                    item.Progress = state.Progress;
                    item.Status = itemStatus;

                    if (state.ErrorCategory is not null)
                    {
                        // Categories not listed here fall back to "Download failed".
                        item.ErrorMessage = state.ErrorCategory switch
                        {
                            DownloadErrorCategory.NoInternet => "No internet connection",
                            DownloadErrorCategory.ServerError => "Server error",
                            DownloadErrorCategory.Timeout => "Timed out",
                            DownloadErrorCategory.FileNotFound => "File not found",
                            DownloadErrorCategory.NotEnoughStorage => "Not enough storage",
                            _ => "Download failed",
                        };
                    }
                }
            }

            // Check if bulk download is complete
            if (IsBulkDownloading && activeCount == 0)
            {
                // Completion needs no active download and every item completed or failed; the
                // IsBulkDownloadComplete check keeps later state changes from recounting. Example:
                // 5 items with 4 completed and 1 failed give 4 successes and 1 failure.
                var allDone = BulkDownloadItems.All(i => i.IsCompleted || i.IsFailed);
                if (allDone && !IsBulkDownloadComplete)
                {
                    IsBulkDownloadComplete = true;
                    BulkDownloadSuccessCount = BulkDownloadItems.Count(i => i.IsCompleted);
                    BulkDownloadFailureCount = BulkDownloadItems.Count(i => i.IsFailed);
                    // HasBulkDownloadFailures is not assigned here, so its change is raised
                    // explicitly after the counts are set.
                    OnPropertyChanged(nameof(HasBulkDownloadFailures));
                }
            }
        }

        // Update overlay on active cards
        var needsDownloadChromeRefresh = false;
        // The set is rebuilt from scratch on every call from the orchestrator's current states.
        _activeDownloadIds.Clear();
        foreach (var (id, state) in states)
        {
            _activeDownloadIds.Add(id);

            // hadOverlay is read before the cards are updated so that a change in IsDownloading
            // can be detected afterwards; cached stays null when no card is indexed for the id.
            var hadOverlay = _cardsById.TryGetValue(id, out var cached) && cached.IsDownloading;
            var updatedAny = false;
            foreach (var card in CardsWithId(id))
            {
                card.UpdateFromState(state);
                updatedAny = true;
            }

            if (!updatedAny && cached is not null)
                cached.UpdateFromState(state);

            // Lifecycle properties are refreshed only when the indexed card's IsDownloading
            // flipped, for example from false to true when a download starts.
            if (hadOverlay != (cached?.IsDownloading ?? false))
            {
                foreach (var card in CardsWithId(id))
                    card.RefreshDownloadLifecycleProperties();
                needsDownloadChromeRefresh = true;
            }
        }

        // Ids that had an overlay on the last call but are missing from the states now get a null
        // state and a lifecycle refresh.
        foreach (var id in _downloadOverlayIds)
        {
            if (_activeDownloadIds.Contains(id))
                continue;

            foreach (var card in CardsWithId(id))
            {
                card.UpdateFromState(null);
                card.RefreshDownloadLifecycleProperties();
            }

            needsDownloadChromeRefresh = true;
        }

        // The remembered overlay set is replaced with the current ids for the next comparison.
        _downloadOverlayIds.Clear();
        foreach (var id in _activeDownloadIds)
            _downloadOverlayIds.Add(id);

        // _overlayCards is emptied only once no download remains in the states.
        if (_activeDownloadIds.Count == 0)
            _overlayCards.Clear();

        if (needsDownloadChromeRefresh)
            RefreshHasDownloadableContent();
    }

    [RelayCommand]
    public async Task NavigateToFolderAsync(FolderEntity folder)
    {
        // Opening a real folder clears the special folder and the playlist leaf so that only one
        // scope is selected; passing false also clears the search.
        CurrentFolder = folder;
        CurrentSpecialFolderId = null;
        ClearPlaylistLeaf();
        CurrentFolderName = folder.Name;
        await LoadCurrentScopeAsync(false);
    }

    private async Task ApplyPendingContentHandoffAsync()
    {
        // Apply a pending deep-link target: the label filter first, then the folder,
        // the special folder or the label view; without a target, land on Home.
        var specialFolderTarget = ContentNavigation.TakePendingSpecialFolder();
        var labelTarget = ContentNavigation.TakePendingLabel();
        var folderTarget = ContentNavigation.TakePendingFolder();

        if (labelTarget is { } labelId)
            await ApplyLabelFilterFromDeepLinkAsync(labelId);

        if (folderTarget is { } targetFolderId)
        {
            // If the folder id cannot be opened, the page falls back to Home instead of staying on
            // the previous scope.
            if (!await NavigateToFolderByIdAsync(targetFolderId))
            {
                CurrentSpecialFolderId = ContentSpecialFolders.Home;
                await LoadCurrentScopeAsync(false);
            }
        }
        else if (specialFolderTarget is { } targetSpecialId)
            await LoadSpecialFolderAsync(targetSpecialId);
        else if (labelTarget is not null)
            await LoadSpecialFolderAsync(ContentSpecialFolders.All);
        else
        {
            CurrentSpecialFolderId = ContentSpecialFolders.Home;
            await LoadCurrentScopeAsync(false);
        }
    }

    public async Task ApplyLabelFilterFromDeepLinkAsync(int labelId)
    {
        await RefreshLabelsAsync();
        // A warning is logged only when selection fails and the label is not already the selected
        // one, so an already-selected label counts as found.
        if (!await LabelFilter.SelectByIdAsync(labelId)
            && LabelFilter.SelectedLabelId != labelId)
        {
            _logger.LogWarning(
                "Deep-link label {Id} was not found in the local catalog",
                labelId);
        }
    }

    public async Task<bool> NavigateToFolderByIdAsync(int folderId)
    {
        // Virtual ids are routed to the playlist path instead of the folder lookup in the data
        // service.
        if (PlaylistFolderIdentity.IsVirtualFolderId(folderId))
            return await NavigateToPlaylistFolderAsync(folderId);

        var folder = await _dataService.GetFolderByIdAsync(folderId);
        if (folder is null)
        {
            _logger.LogWarning("Deep-link folder {Id} was not found in the local catalog", folderId);
            return false;
        }

        await NavigateToFolderAsync(folder);
        return true;
    }

    /// <summary>Opens a playlist-derived virtual folder id (tree navigation and deep links).</summary>
    public Task<bool> NavigateToPlaylistFolderAsync(int folderId) =>
        OpenPlaylistFolderAsync(folderId, preferRebindOnly: false);

    /// <summary>
    /// Returns false for non-virtual ids, for read failures and for ids the library cannot select;
    /// otherwise it returns IsPlaylistScope as it stands after the load.
    /// </summary>
    private async Task<bool> OpenPlaylistFolderAsync(int folderId, bool preferRebindOnly)
    {
        if (!PlaylistFolderIdentity.IsVirtualFolderId(folderId))
            return false;

        PlaylistLibrary library;
        try
        {
            library = await _dataService.GetPlaylistLibraryAsync(_settings.UserId ?? 0);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Playlist folder open failed for {FolderId}", folderId);
            return false;
        }

        if (!library.TrySelect(folderId, out var leaf))
        {
            // A missing id is logged only when library.Flag is set; either way the method returns
            // false.
            if (library.Flag)
                _logger.LogWarning("Playlist folder {Id} was not found", folderId);
            return false;
        }

        RememberPlaylistLibrary(library, reuseForTree: false);

        CurrentFolder = null;
        // A null leaf means the Playlists root. The pending fields tell the next scope load what
        // to show without reading the library again.
        if (leaf is null)
        {
            ClearPlaylistLeaf();
            CurrentSpecialFolderId = ContentSpecialFolders.Playlists;
            _pendingPlaylistRoot = true;
            _pendingPlaylistLeaf = null;
        }
        else
        {
            ApplyPlaylistLeaf(leaf);
            _pendingPlaylistLeaf = leaf;
            _pendingPlaylistRoot = false;
        }

        // The finally block resets both pending fields even if the load throws or never reaches
        // the playlist query, so they cannot leak into a later load.
        try
        {
            await LoadCurrentScopeAsync(preferRebindOnly);
        }
        finally
        {
            _pendingPlaylistLeaf = null;
            _pendingPlaylistRoot = false;
        }

        return IsPlaylistScope;
    }

    [RelayCommand]
    public Task NavigateToBreadcrumbAsync(FolderEntity folder) => NavigateToFolderAsync(folder);

    [RelayCommand]
    public Task NavigateToHomeAsync() => LoadSpecialFolderAsync(ContentSpecialFolders.Home);

    private Task ReloadPresentationsForCurrentScopeAsync() =>
        LoadCurrentScopeAsync(preferRebindOnly: true, clearSearch: false);

    [RelayCommand]
    public Task LoadSpecialFolderAsync(int specialFolderId) =>
        LoadSpecialFolderCoreAsync(specialFolderId, preferRebindOnly: false);

    private async Task LoadSpecialFolderCoreAsync(int specialFolderId, bool preferRebindOnly)
    {
        // Virtual ids go through the playlist path; if that fails, Home is loaded with the same
        // preferRebindOnly.
        if (PlaylistFolderIdentity.IsVirtualFolderId(specialFolderId))
        {
            if (!await OpenPlaylistFolderAsync(specialFolderId, preferRebindOnly))
                await LoadSpecialFolderCoreAsync(ContentSpecialFolders.Home, preferRebindOnly);
            return;
        }

        // Any other id that is not a special folder is ignored, and the current scope is left
        // unchanged.
        if (!ContentSpecialFolders.IsSpecialFolderId(specialFolderId))
            return;

        CurrentFolder = null;
        ClearPlaylistLeaf();
        CurrentSpecialFolderId = specialFolderId;
        await LoadCurrentScopeAsync(preferRebindOnly);
    }

    // Loads the current scope through RefreshCollectionsAsync; here the search is cleared unless
    // the caller says otherwise.
    private Task LoadCurrentScopeAsync(bool preferRebindOnly, bool clearSearch = true) =>
        RefreshCollectionsAsync(preferRebindOnly, clearSearch);

    // Playlist scope load: a pending root or leaf is served first; otherwise the library is read and
    // the selected leaf's active rows are loaded. With playlists disabled the scope falls back to
    // Home; a failed read keeps the last-known rows; a missing leaf lands on the empty Playlists menu.
    private async Task<(List<PresentationEntity> Rows, string Title)> LoadPlaylistScopeQueryAsync()
    {
        // A pending root returns empty rows titled "Playlists" without reading the library, and
        // clears both pending fields.
        if (_pendingPlaylistRoot)
        {
            _pendingPlaylistRoot = false;
            _pendingPlaylistLeaf = null;
            return ([], "Playlists");
        }

        if (_pendingPlaylistLeaf is { } pendingLeaf)
        {
            _pendingPlaylistLeaf = null;
            return await LoadPlaylistLeafPresentationsAsync(pendingLeaf);
        }

        PlaylistLibrary library;
        try
        {
            library = await _dataService.GetPlaylistLibraryAsync(_settings.UserId ?? 0);
            RememberPlaylistLibrary(library, reuseForTree: true);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Playlist folder read failed");
            // On a read failure, the last-known rows and the current title are returned, with
            // "Playlists" when there is no folder name.
            return (_allPresentations, CurrentFolderName ?? "Playlists");
        }

        // When library.Flag is false, the scope switches to Home and Home's rows are loaded; Item1
        // gives the rows and Item3 the title.
        if (!library.Flag)
        {
            ClearPlaylistLeaf();
            CurrentFolder = null;
            CurrentSpecialFolderId = ContentSpecialFolders.Home;
            var bootstrap = await _dataService.LoadSpecialFolderAsync(
                ContentSpecialFolders.Home,
                _settings.UserId ?? 0);
            return (bootstrap.Item1, bootstrap.Item3);
        }

        // A previously selected leaf is looked up again by its local id in the fresh library; if
        // it is gone, the scope drops to the empty Playlists menu.
        if (_currentPlaylistLocalId is { } selectedId
            && library.FindByLocalId(selectedId) is { } selectedLeaf)
        {
            ApplyPlaylistLeaf(selectedLeaf);
            return await LoadPlaylistLeafPresentationsAsync(selectedLeaf);
        }

        ClearPlaylistLeaf();
        CurrentSpecialFolderId = ContentSpecialFolders.Playlists;
        return ([], "Playlists");
    }

    /// <summary>
    /// _playlistLibraryCurrent is set only when reuseForTree is true, and it is never reset here.
    /// </summary>
    private void RememberPlaylistLibrary(PlaylistLibrary library, bool reuseForTree)
    {
        _lastPlaylistLibrary = library;
        SetPlaylistsEnabled(library.Flag);
        if (reuseForTree)
            _playlistLibraryCurrent = true;
    }

    [RelayCommand]
    public async Task CreateFolderAsync(string name)
    {
        // Blank names are ignored and the name is trimmed; the parent is the current folder, or
        // null at the top level.
        if (string.IsNullOrWhiteSpace(name)) return;

        var folder = await _dataService.CreateFolderAsync(
            name.Trim(),
            CurrentFolder?.Id,
            _settings.UserId ?? 0);

        if (folder is not null)
        {
            await RunOnUIThreadAsync(() =>
            {
                // The new folder is inserted at index 0 for immediate feedback, then
                // ReloadFromDbAsync replaces the lists from the database.
                Folders.Insert(0, folder);
                UpdateEmptyState(true);
            });
            await ReloadFromDbAsync();
        }
        else
        {
            SetError("Failed to create folder.");
        }
    }

    public async Task RenameFolderAsync(FolderEntity folder, string newName)
    {
        if (string.IsNullOrWhiteSpace(newName)) return;

        var renamed = await _dataService.RenameFolderAsync(folder.Id, newName.Trim(), _settings.UserId ?? 0);
        if (renamed is not null)
        {
            await RunOnUIThreadAsync(() =>
            {
                // Removing and reinserting at the same index makes the collection report a change
                // for that slot while keeping the folder's position.
                folder.Name = newName.Trim();
                var index = Folders.IndexOf(folder);
                if (index >= 0)
                {
                    Folders.RemoveAt(index);
                    Folders.Insert(index, folder);
                }
            });
            await ReloadFromDbAsync();
        }
        else
        {
            SetError("Failed to rename folder.");
        }
    }

    public async Task DeleteFolderAsync(FolderEntity folder)
    {
        // A false result leaves Folders and the current scope untouched and only shows an error.
        if (await _dataService.DeleteFolderAsync(folder.Id))
        {
            await RunOnUIThreadAsync(() =>
            {
                Folders.Remove(folder);
                UpdateEmptyState(true);
            });
            // The page leaves a deleted folder it was showing before the list and tree reload.
            if (CurrentFolder?.Id == folder.Id)
                await NavigateToHomeAsync();
            await ReloadFromDbAsync();
        }
        else
        {
            SetError("Failed to delete folder.");
        }
    }

    /// <summary>
    /// Any depth above zero means an edit is being applied; Volatile.Read makes a value written on
    /// another thread visible here.
    /// </summary>
    public bool IsApplyingPlaylistEdit => Volatile.Read(ref _playlistEditDepth) > 0;

    public bool ShowAddToPlaylist => _playlistsEnabled;

    /// <summary>
    /// This is true only on the Playlists root: playlists enabled, no search, no folder, no open
    /// leaf, and the special folder set to Playlists; a null special folder reads as 0.
    /// </summary>
    public bool ShowPlaylistNew =>
        _playlistsEnabled &&
        !HasSearchQuery &&
        CurrentFolder is null &&
        !_currentPlaylistLocalId.HasValue &&
        CurrentSpecialFolderId.GetValueOrDefault() == ContentSpecialFolders.Playlists;

    public bool ShowPlaylistPresent => !HasSearchQuery && _currentPlaylistLocalId.HasValue;

    /// <summary>
    /// Edits also require the open leaf to be a personal playlist.
    /// </summary>
    public bool ShowPlaylistEdits =>
        !HasSearchQuery &&
        _currentPlaylistLocalId.HasValue &&
        _currentPlaylistIsPersonal;

    public bool ShowPlaylistRemove => ShowPlaylistEdits;

    public bool ShowPlaylistActions =>
        ShowPlaylistPresent || ShowPlaylistNew || ShowPlaylistEdits;

    /// <summary>
    /// Reordering needs at least two presentations in the open playlist.
    /// </summary>
    public bool CanReorderPlaylist => ShowPlaylistEdits && _playlistPresentationOrder.Count > 1;

    private void SetPlaylistsEnabled(bool enabled)
    {
        // The early return skips the change notifications when the value is unchanged.
        if (_playlistsEnabled == enabled) return;
        _playlistsEnabled = enabled;
        OnPropertyChanged(nameof(ShowAddToPlaylist));
        NotifyPlaylistEdits();
    }
}
