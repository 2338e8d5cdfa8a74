using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using Microsoft.Extensions.Logging;
using Wpf.Ui.Controls;

namespace ZaltaNix.ViewModels;

/// <summary>
/// ViewModel for the Content page — displays presentations and folders
/// with folder navigation, search, and state management.
/// </summary>
public sealed partial class ContentViewModel : BaseViewModel
{
    /// <summary>
    /// Sync path calls this when the server says the team is no longer accessible (404 / 403).
    /// Drops the previous team’s in-memory catalog until fresh data loads — avoids stale tiles
    /// on the new team and avoids treating RLS rejections as fatal shell errors.
    /// </summary>
    public void ClearStaleCatalogForTeamChange()
    {
        _searchCts?.Cancel();
        // Unhooking Tick keeps a pending debounce from firing a search against the cleared
        // catalog.
        if (_searchDebounceTimer != null)
        {
            _searchDebounceTimer.Stop();
            _searchDebounceTimer.Tick -= SearchDebounce_Tick;
        }

        // Checked first so an empty SearchText raises no change notification.
        if (SearchText.Length > 0)
            SearchText = string.Empty;

        _searchDebounceTimer?.Stop();
        _allPresentations = [];
        _allFolders = [];
        _folderCatalog = [];
        _cardsById = [];
        _activeResultPresentationIds = [];
        Presentations = [];
        Folders = [];
        LibraryItems = [];
        FolderTreeRoots = [];
        Breadcrumbs = [];
        CurrentFolder = null;
        // Also clears pending playlist navigation so nothing from the old team reopens later.
        ClearPlaylistLeaf();
        // The cached playlist library belongs to the old team and must not be reused for the new
        // one.
        _lastPlaylistLibrary = null;
        _playlistLibraryCurrent = false;
        CurrentSpecialFolderId = ContentSpecialFolders.Home;
        CurrentFolderName = Strings.Shell_Nav_Home;
        SelectedPresentation = null;
        LabelFilter.Clear();
        HasSearchQuery = false;
        IsSearching = false;
        NoSearchResults = false;
        HasData = false;
        ClearCatalogError();
        // Presumably passing true shows the empty state; no catalog remains until the new team
        // loads.
        UpdateEmptyState(true);

        _logger.LogInformation(
            "Content cleared in-memory catalog after remote team change (waiting for new-team paint)");
    }

    /// <summary>
    /// Hides the full-screen team overlay once the new team’s library is on screen.
    /// </summary>
    private async Task CompletePendingTeamSwitchAsync()
    {
        // Runs at most once per switch: the flag is cleared before awaiting so a second paint
        // cannot complete the switch again.
        if (!_awaitingTeamCatalogPaint)
            return;
        _awaitingTeamCatalogPaint = false;

        if (_teamSwitch.IsSwitching)
            await _teamSwitch.CompleteSwitchAsync().ConfigureAwait(false);
    }

    private void FailPendingTeamSwitch(string message)
    {
        // Same once-only rule as completion; a failure after the catalog painted is ignored.
        if (!_awaitingTeamCatalogPaint)
            return;
        _awaitingTeamCatalogPaint = false;
        // Also fails when only the overlay is visible, so it is never left on screen.
        if (_teamSwitch.IsSwitching || _teamSwitch.IsVisible)
            _teamSwitch.FailSwitch(message);
    }

    public int? CurrentPlaylistLocalId => _currentPlaylistLocalId;

    /// <summary>True when the open playlist folder has presentations to play.</summary>
    public bool CanPresentPlaylist =>
        ShowPlaylistPresent && PlaylistPlayback.CanPresent(_playlistPresentationOrder);

    public string? CurrentPlaylistUuid => _currentPlaylistUuid;

    /// <summary>
    /// Folder tree pane width — 220 when open, 0 when closed.
    /// </summary>
    public double FolderTreePaneWidth => IsFolderTreeOpen ? 220 : 0;

    /// <summary>
    /// Icon for the Folders toggle button: PanelLeftContract when open (click to close),
    /// PanelLeftExpand when closed (click to open).
    /// </summary>
    public SymbolRegular FolderTreeToggleIcon =>
        IsFolderTreeOpen ? SymbolRegular.PanelLeftContract20 : SymbolRegular.PanelLeftExpand20;

    /// <summary>
    /// Tooltip for the Folders toggle button: "Hide Folders" when open, "Show Folders" when closed.
    /// </summary>
    public string FolderTreeToggleName =>
        IsFolderTreeOpen ? Strings.Content_FolderTree_Hide : Strings.Content_FolderTree_Show;

    // ---- Folder tree commands -------------------------------------------

    /// <summary>
    /// Toggle the Folder Tree panel open/closed. Toolbar Folders button calls this.
    /// </summary>
    [RelayCommand]
    private void ToggleFolderTree()
    {
        IsFolderTreeOpen = !IsFolderTreeOpen;
    }

    /// <summary>
    /// Called when the user taps a node in the Folder Tree. Navigates to that folder.
    /// </summary>
    [RelayCommand]
    public async Task SelectFolderTreeNodeAsync(ContentFolderTreeNode? node)
    {
        // _syncingTreeSelection is set while the tree is rebuilt or reselected; node events raised
        // then come from code, not the user, and must not navigate.
        if (node == null || _syncingTreeSelection) return;

        if (PlaylistFolderIdentity.IsVirtualFolderId(node.Id) || node.PlaylistLocalId is not null)
        {
            // Already showing this exact playlist: both the special id and the playlist local id
            // must match, since several playlists can share a folder id.
            if (CurrentFolder == null &&
                CurrentSpecialFolderId == node.Id &&
                _currentPlaylistLocalId == node.PlaylistLocalId)
                return;

            // When the playlist node can no longer be resolved, fall back to Home (-1) rather than
            // leaving the view on a folder that no longer exists.
            if (!await NavigateToPlaylistFolderAsync(node.Id))
                await LoadSpecialFolderAsync(ContentSpecialFolders.Home);
            return;
        }

        if (node.IsSpecial)
        {
            if (CurrentFolder == null && CurrentSpecialFolderId == node.Id)
                return;
            await LoadSpecialFolderAsync(node.Id);
            return;
        }

        if (node.Folder == null) return;
        if (CurrentFolder?.Id == node.Id) return;
        await NavigateToFolderAsync(node.Folder);
    }

    /// <summary>
    /// Fetch the folder catalog + visibility pins and rebuild the FolderTreeRoots collection.
    /// Called on every team load, after Create/Edit/Delete folder, and when toggling the panel.
    /// </summary>
    private async Task RebuildFolderTreeAsync()
    {
        // Both lookups take the signed-in user's id (0 when unset) and find the team from it.
        int userId = _settings.UserId ?? 0;

        var foldersTask = _dataService.GetAllFoldersOrderedAsync();
        var visTask = _dataService.GetSpecialFolderVisibilityAsync(userId);
        // Playlists are fetched alongside the rest, or reused while the last library is current.
        bool useCached = _playlistLibraryCurrent;
        // Consumed once: the cached library is reused only for the single rebuild right after it
        // was marked current, so later rebuilds read fresh data.
        _playlistLibraryCurrent = false;
        Task<PlaylistLibrary> playlistTask = useCached && _lastPlaylistLibrary is { } cached
            ? Task.FromResult(cached)
            : _dataService.GetPlaylistLibraryAsync(userId);

        try
        {
            // Only folders and visibility are awaited here; a playlist failure is handled
            // separately by falling back to the last library.
            await Task.WhenAll(foldersTask, visTask);
        }
        catch
        {
            if (!playlistTask.IsCompleted)
            {
                // If this task faults later, nothing would observe its exception; the continuation
                // reads it so it is not reported as unobserved.
                _ = playlistTask.ContinueWith(
                    t => t.Exception,
                    TaskContinuationOptions.OnlyOnFaulted);
            }
            throw;
        }

        _folderCatalog = await foldersTask;
        var (showNew, showFavorites, showMyContent) = await visTask;
        var library = await PlaylistLibraryOrLastAsync(playlistTask);

        // Playlists turned off while one is open — fall back to Home.
        bool playlistScope = IsPlaylistScope;
        // Leaves the playlist scope before building, so the tree is built for Home and playlist
        // nodes are not shown as current.
        if (!library.Flag && playlistScope)
        {
            ClearPlaylistLeaf();
            _pendingPlaylistLeaf = null;
            _pendingPlaylistRoot = false;
            CurrentFolder = null;
            CurrentSpecialFolderId = ContentSpecialFolders.Home;
            playlistScope = false;
        }

        // Expanded ids are collected from the old tree so a rebuild keeps the user's open
        // branches; an empty tree passes null.
        HashSet<int>? toExpand = FolderTreeRoots.Count > 0
            ? ContentFolderTreeBuilder.CollectExpandedIds(FolderTreeRoots)
            : null;

        int currentId = SelectedTreeId;
        var visibility = new ContentFolderTreeBuilder.SpecialFolderVisibility(
            showNew, showFavorites, showMyContent, library.ShowInTree(playlistScope));
        var roots = ContentFolderTreeBuilder.Build(
            _folderCatalog, visibility, currentId, toExpand, library.Leaves);

        // Ensures the current node is visible even if its ancestors were collapsed before.
        ContentFolderTreeBuilder.ExpandPathTo(roots, currentId);

        await RunOnUIThreadAsync(() =>
        {
            _syncingTreeSelection = true;
            FolderTreeRoots = new ObservableCollection<ContentFolderTreeNode>(roots);
            // Clears the guard only after the new tree has been bound at Loaded priority, so
            // selection events raised while the TreeView builds containers do not trigger
            // navigation.
            _dispatcher.BeginInvoke(() =>
            {
                _syncingTreeSelection = false;
                SyncFolderTreeSelection();
            }, DispatcherPriority.Loaded);
        });
    }

    /// <summary>
    /// Update IsCurrent flags after navigation. Cheaper than rebuilding the whole tree
    /// because it just walks the existing node references.
    /// </summary>
    private void SyncFolderTreeSelection()
    {
        int currentId = SelectedTreeId;
        // Guards against the tree raising selection callbacks while IsCurrent flags change;
        // finally restores it even if applying throws.
        _syncingTreeSelection = true;
        try
        {
            ContentFolderTreeBuilder.ApplySelection(FolderTreeRoots, currentId);
            ContentFolderTreeBuilder.ExpandPathTo(FolderTreeRoots, currentId);
        }
        finally
        {
            _syncingTreeSelection = false;
        }
    }

    /// <summary>
    /// Convenience — the ID of whatever is currently displayed. Either a real folder ID
    /// (positive) or a special folder ID (negative, Home when unset). Used for IsCurrent comparison in the tree.
    /// </summary>
    private int SelectedTreeId => CurrentFolder?.Id ?? CurrentSpecialFolderId ?? -1;
    /// <summary>
    /// Playlist scope means no real folder is open and either a specific playlist is open or the
    /// playlist root (-8) is shown.
    /// </summary>
    private bool IsPlaylistScope => CurrentFolder == null &&
        (_currentPlaylistLocalId != null ||
         CurrentSpecialFolderId == ContentSpecialFolders.Playlists);

    private void ClearPlaylistLeaf()
    {
        _currentPlaylistLocalId = null;
        _currentPlaylistUuid = null;
        _currentPlaylistIsPersonal = false;
        _currentPlaylistName = null;
        _playlistPresentationOrder = PlaylistFolderIdentity.NoPresentationIds;
        _pendingPlaylistLeaf = null;
        _pendingPlaylistRoot = false;
        // Playlist present and edit bindings and the command's CanExecute depend on these fields
        // and must be refreshed.
        NotifyPlaylistPresent();
    }

    private void NotifyPlaylistPresent()
    {
        OnPropertyChanged(nameof(ShowPlaylistPresent));
        OnPropertyChanged(nameof(CanPresentPlaylist));
        PresentPlaylistCommand.NotifyCanExecuteChanged();
        NotifyPlaylistEdits();
    }

    private void ApplyPlaylistLeaf(PlaylistFolderLeaf leaf)
    {
        _currentPlaylistLocalId = leaf.LocalId;
        _currentPlaylistUuid = leaf.Uuid;
        _currentPlaylistIsPersonal = leaf.IsPersonal;
        _currentPlaylistName = PlaylistFolderIdentity.DisplayName(leaf.Name);
        // A leaf without its own folder id is shown under the playlist root id -8.
        CurrentSpecialFolderId = leaf.FolderId ?? ContentSpecialFolders.Playlists;
        _playlistPresentationOrder = leaf.PresentationIds;
        NotifyPlaylistPresent();
    }

    /// <summary>
    /// Await the library read; on failure reuse the last good list rather than
    /// collapsing the playlist section.
    /// </summary>
    private async Task<PlaylistLibrary> PlaylistLibraryOrLastAsync(
        Task<PlaylistLibrary> playlistTask)
    {
        try
        {
            var library = await playlistTask;
            // Keeps the last good library so a failed read later can reuse it instead of dropping
            // the playlist section.
            _lastPlaylistLibrary = library; SetPlaylistsEnabled(library.Flag);
            return library;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Playlist folder read failed");
            // With no earlier success, the empty library is used, so the tree shows no playlists
            // rather than failing.
            return _lastPlaylistLibrary ?? PlaylistLibrary.Empty;
        }
    }

    // ---- Breadcrumb rebuild ----------------------------------------------

    /// <summary>
    /// Walk the parent chain from the given folder up to root and replace `Breadcrumbs`.
    /// Uses the locally-cached `_folderCatalog` for the walk so we don't round-trip to the DB.
    /// </summary>
    private void RebuildBreadcrumbsFor(FolderEntity folder)
    {
        var path = ContentFolderTreeBuilder.PathToRoot(folder, _folderCatalog);
        Breadcrumbs = new ObservableCollection<FolderEntity>(path);
    }

}
