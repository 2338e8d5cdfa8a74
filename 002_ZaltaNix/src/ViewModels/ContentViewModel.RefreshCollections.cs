/*
 * Reloads the presentations for the current scope, which is a folder tree, a single folder, a
 * playlist or a special folder, and binds them into the view's collections on the UI thread. Every
 * refresh takes a generation number, and a refresh that a newer one has overtaken stops before
 * storing its results or setting an error. The query, the label refresh and the UI binding are
 * timed separately. A finally block logs those timings with the final counts.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;
using System.Linq;
using System.Net.Http;
using System.Windows;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace ZaltaNix.ViewModels;

public sealed partial class ContentViewModel : BaseViewModel
{
    public enum CatalogLaunchKind
    {
        FirstLoginEmpty = 0,
        ReturningCache = 1,
        AlreadySyncedThisSession = 2,
    }

    private sealed class PlaylistNameSaveState
    {
        public int LocalId { get; set; }
        public bool Wrote { get; set; }
    }

    /// <summary>
    /// Incremented at the start of every refresh. Each refresh compares its captured value against
    /// this field after each await to detect that it has been superseded.
    /// </summary>
    private int _refreshGeneration;

    private async Task RefreshCollectionsAsync(bool preferRebindOnly = false, bool clearSearch = false)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        long queryMs = 0, labelsMs = 0, uiMs = 0;
        bool labelsSkipped = false;
        // Used only for logging. It is -1 when neither a folder nor a special folder is selected.
        var scopeId = CurrentFolder?.Id ?? CurrentSpecialFolderId ?? -1;
        var generation = ++_refreshGeneration;
        // This reset happens before any await, so it applies even if this refresh is later
        // superseded.
        if (!IsPlaylistScope)
            _playlistLibraryCurrent = false;

        try
        {
            try
            {
                string displayName;

                if (clearSearch && (HasSearchQuery || !string.IsNullOrWhiteSpace(SearchText)))
                    await ClearSearchAsync();

                // A rebind-only refresh, or one with data already shown, does not raise the
                // loading state.
                if (!preferRebindOnly && !HasData)
                    IsLoading = true;

                ClearError();

                var queryTimer = System.Diagnostics.Stopwatch.StartNew();
                // The folder branches also need a non-null CurrentFolder. Without one, control
                // falls through to the playlist or special-folder branch.
                var scopeQuery = ContentLibraryScope.Resolve(CurrentFolder?.Id, LabelFilter.HasSelectedLabel);

                List<PresentationEntity> presentations;
                if (scopeQuery == ContentLibraryScope.QueryKind.FolderTree &&
                    CurrentFolder is { } treeFolder)
                {
                    displayName = treeFolder.Name;
                    presentations = await _dataService.GetPresentationsInFolderTreeAsync(treeFolder.Id);
                }
                else if (scopeQuery == ContentLibraryScope.QueryKind.FolderOnly &&
                         CurrentFolder is { } folder)
                {
                    displayName = folder.Name;
                    presentations = await _dataService.GetPresentationsByFolderAsync(folder.Id);
                }
                else if (IsPlaylistScope)
                {
                    (presentations, displayName) = await LoadPlaylistScopeQueryAsync();
                }
                else
                {
                    var specialFolderId = CurrentSpecialFolderId ?? -1;
                    // When none is set, -1 loads Home. An unknown special folder id ends the load
                    // before any state is touched; the finally block still runs and logs zeros.
                    if (!ContentSpecialFolders.IsSpecialFolderId(specialFolderId))
                        return;

                    (presentations, _, displayName) =
                        await _dataService.LoadSpecialFolderAsync(
                            specialFolderId,
                            _settings.UserId ?? default);
                }

                queryMs = queryTimer.ElapsedMilliseconds;

                // If another refresh started while the query ran, this one returns without
                // touching the collections.
                if (generation != _refreshGeneration)
                    return;

                _allPresentations = presentations;
                _allFolders = [];

                // Labels are skipped on a full refresh when no label is selected and more than one
                // option already exists. Rebind-only refreshes, and refreshes with a selected
                // label, always reload labels.
                if (!preferRebindOnly && !LabelFilter.SelectedLabelId.HasValue &&
                    LabelFilter.Options.Count > 1)
                {
                    labelsSkipped = true;
                }
                else
                {
                    var labelsTimer = System.Diagnostics.Stopwatch.StartNew();
                    await RefreshLabelsAsync();
                    labelsMs = labelsTimer.ElapsedMilliseconds;
                }

                // A second check covers refreshes started during the label await.
                if (generation != _refreshGeneration)
                    return;

                var uiTimer = System.Diagnostics.Stopwatch.StartNew();
                await RunOnUIThreadAsync(() =>
                {
                    CurrentFolderName = displayName;

                    if (CurrentFolder != null)
                        RebuildBreadcrumbsFor(CurrentFolder);
                    else
                        Breadcrumbs.Clear();

                    // On a full refresh the empty state is always updated. On a rebind it is
                    // updated only when ApplyFilters reports that the collections changed.
                    var colsChanged = ApplyFilters();
                    UpdateEmptyState(!preferRebindOnly || colsChanged);
                    SyncFolderTreeSelection();
                });
                uiMs = uiTimer.ElapsedMilliseconds;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading content scope {Id}", scopeId);
                // A superseded refresh logs its failure but leaves the error state to the newer
                // refresh.
                if (generation == _refreshGeneration)
                    SetError("Failed to load content.");
            }
        }
        finally
        {
            // Runs even after an early return. Only full refreshes clear IsLoading, and only when
            // ShouldHoldFullPageLoading does not ask to keep it for the current HasData and sync
            // state.
            if (!preferRebindOnly && !ShouldHoldFullPageLoading(HasData, _dataService.HasSyncedThisSession))
            {
                await RunOnUIThreadAsync(() => IsLoading = false);
            }

            _logger.LogInformation(
                "ContentPerf folder={FolderId} name={Name} rebindOnly={Rebind} queryMs={QueryMs} labelsMs={LabelsMs} labelsSkipped={LabelsSkipped} uiMs={UiMs} totalMs={TotalMs} presentations={Presentations} folders={Folders}",
                scopeId, CurrentFolderName, preferRebindOnly, queryMs, labelsMs, labelsSkipped,
                uiMs, sw.ElapsedMilliseconds, Presentations.Count, Folders.Count);
        }
    }

    /// <summary>
    /// Fetches a playlist leaf's presentations by their ids and pairs them with the display name
    /// derived from the leaf name.
    /// </summary>
    private async Task<(List<PresentationEntity> Presentations, string DisplayName)>
        LoadPlaylistLeafPresentationsAsync(PlaylistFolderLeaf leaf)
    {
        var list = await _dataService.GetPlaylistPresentationsAsync(leaf.PresentationIds);
        return (list, PlaylistFolderIdentity.DisplayName(leaf.Name));
    }
}
