/*
 * Runs the content grid's search and label filtering. PerformSearchAsync cancels any earlier
 * search, tags the new one with a generation number, tries the remote search first and falls back
 * to local search, then narrows results to the current folder, playlist or special folder before
 * building cards on the UI thread. Alongside the results it keeps an analytics context of event
 * id, query and result ids, which RecordOpenFromSearch later uses to attribute an opened
 * presentation to that search. It also reacts to remote team changes by clearing the stale catalog
 * on the dispatcher thread.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public sealed partial class ContentViewModel
{
    [RelayCommand]
    public async Task SelectLabelFilterAsync(string? name)
    {
        // The label id is looked up before selection so the labels for it are ensured in the data
        // before the filter is applied; an unknown name skips that step.
        var pickedId = LabelFilter.FindLabelId(name);
        if (pickedId is { } labelId)
        {
            await _dataService.EnsurePresentationLabelsForLabelAsync(labelId);
        }

        // If the selection reports false, the method stops without searching or reloading.
        if (!await LabelFilter.SelectAsync(name))
        {
            return;
        }

        // With an active query the search is rerun at once so the new label filter applies to its
        // results; without one, the current scope is reloaded.
        if (HasSearchQuery)
        {
            await PerformSearchAsync(SearchText, immediate: true);
        }
        else
        {
            await ReloadPresentationsForCurrentScopeAsync();
        }
    }

    private void SearchDebounce_Tick(object? sender, EventArgs e)
    {
        // The timer is stopped so each debounce period fires at most one search, and the search is
        // started without being awaited.
        _searchDebounceTimer?.Stop();
        _ = PerformSearchAsync(SearchText);
    }

    [RelayCommand]
    public Task SubmitSearchAsync() => PerformSearchAsync(SearchText, immediate: true);

    [RelayCommand]
    public async Task ClearSearchAsync()
    {
        // Setting the text and then searching an empty string resets every search flag and
        // restores the normal filtered view.
        SearchText = string.Empty;
        await PerformSearchAsync(string.Empty, immediate: true);
    }

    public async Task PerformSearchAsync(string? query, bool immediate = false)
    {
        // The previous search is canceled, and the generation number is compared after each await
        // so a superseded search drops its results even if cancellation arrives late. Example:
        // "ab" runs as generation 5, typing "abc" starts generation 6, and when "ab" returns, 5
        // differs from 6 so it exits.
        _searchCts?.Cancel();
        _searchCts = new CancellationTokenSource();
        var ct = _searchCts.Token;
        var generation = Interlocked.Increment(ref _searchGeneration);

        var trimmed = query?.Trim() ?? string.Empty;
        // An empty or whitespace-only query clears analytics and search flags and reapplies the
        // normal filters.
        if (string.IsNullOrEmpty(trimmed))
        {
            ClearSearchAnalyticsContext();
            await RunOnUIThreadAsync(() =>
            {
                HasSearchQuery = false;
                IsSearching = false;
                NoSearchResults = false;
                ApplyFilters();
                UpdateEmptyState(forcePublishScroll: true);
            });
            return;
        }

        await RunOnUIThreadAsync(() =>
        {
            HasSearchQuery = true;
            IsSearching = true;
            NoSearchResults = false;
        });

        _ = immediate;

        try
        {
            ClearSearchAnalyticsContext();
            // ConfigureAwait(false) lets later code run off the UI thread, which is why every
            // property change below goes through RunOnUIThreadAsync.
            var remotePage = await _remoteSearch.SearchPresentationsAsync(trimmed, ct).ConfigureAwait(false);

            if (generation != Volatile.Read(ref _searchGeneration))
            {
                return;
            }

            List<PresentationEntity> results;
            // The helper is told only whether a remote page came back; on the local path up to 500
            // local matches are used and a local search event is recorded.
            if (PresentationSearchAnalytics.ShouldLocalAuthorGridSearchEvent(remotePage is not null))
            {
                var (localList, matchCount) = await _searchService
                    .SearchPresentationsLocalAsync(trimmed, 500, ct).ConfigureAwait(false);
                if (generation != Volatile.Read(ref _searchGeneration))
                {
                    return;
                }

                results = localList;
                await RecordLocalGridSearchEventAsync(trimmed, matchCount, results.Select(p => p.Id).ToList(), ct)
                    .ConfigureAwait(false);
            }
            else if (remotePage!.Hits.Count == 0)
            {
                // With zero remote hits, local matches are shown, but when the server supplied an
                // event id the analytics context keeps it with an empty result list.
                var (fallbackResults, _) = await _searchService
                    .SearchPresentationsLocalAsync(trimmed, 500, ct).ConfigureAwait(false);
                if (generation != Volatile.Read(ref _searchGeneration))
                {
                    return;
                }

                results = fallbackResults;
                if (!string.IsNullOrEmpty(remotePage.SearchEventUuid))
                {
                    _activeSearchEventUuid = remotePage.SearchEventUuid;
                    _activeSearchQuery = trimmed;
                    _activeResultPresentationIds = new List<int>();
                }
            }
            else
            {
                var hitIds = remotePage.HitPresentationIds;
                // Remote hits are loaded as entities in the order the server ranked them.
                results = await _searchService
                    .GetPresentationsByIdsOrderedAsync(hitIds, ct).ConfigureAwait(false);

                if (generation != Volatile.Read(ref _searchGeneration))
                {
                    return;
                }

                // A null result from the helper sets no analytics context, leaving the one cleared
                // at the start of the search.
                var analyticsHitIds = PresentationSearchAnalytics.AnalyticsHitIds(hitIds, results.Count);
                if (analyticsHitIds is not null)
                {
                    _activeSearchEventUuid = remotePage.SearchEventUuid;
                    _activeSearchQuery = trimmed;
                    _activeResultPresentationIds = analyticsHitIds.ToList();
                }
            }

            if (generation != Volatile.Read(ref _searchGeneration))
            {
                return;
            }

            // Scope the results to the scope the user is currently in instead of dumping
            // global matches across "All presentations", so search behaves like navigation.
            if (CurrentFolder is not null)
            {
                // Inside a folder, only results in that folder or its subfolders are kept.
                var scoped = await _dataService
                    .GetPresentationIdsInFolderTreeAsync(CurrentFolder.Id)
                    .ConfigureAwait(false);
                results = FilterByAllowedIds(results, scoped);
            }
            else if (_currentPlaylistLocalId is not null)
            {
                // Inside an open playlist, results are arranged by the playlist's stored
                // presentation order.
                results = PlaylistFolderIdentity.Ordered(
                    results,
                    _playlistPresentationOrder,
                    p => p.Id);
            }
            else if (CurrentSpecialFolderId == ContentSpecialFolders.Playlists)
            {
                // The playlists special folder shows no presentations while searching.
                results = new List<PresentationEntity>();
            }
            else if (CurrentSpecialFolderId is { } specialId
                     && specialId is not -1
                     && specialId is not -6)
            {
                // Other special folders, except ids -1 and -6, keep only results already loaded in
                // _allPresentations; -1, -6 and having no scope keep the full result list.
                results = FilterByAllowedIds(results, PresentationIdSet(_allPresentations));
            }

            if (generation != Volatile.Read(ref _searchGeneration))
            {
                return;
            }

            // NoSearchResults is based on the count before ApplySearchResults drops label-filtered
            // cards.
            await RunOnUIThreadAsync(() =>
            {
                ApplySearchResults(results);
                IsSearching = false;
                NoSearchResults = results.Count == 0;
                UpdateEmptyState(forcePublishScroll: true);
            });
        }
        catch (OperationCanceledException)
        {
            // Expected when a newer search supersedes this one.
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Content grid search failed query={Query}", trimmed);
            // The error is shown only if this is still the latest search.
            if (generation == Volatile.Read(ref _searchGeneration))
            {
                await RunOnUIThreadAsync(() =>
                {
                    IsSearching = false;
                    SetError("Search failed. Please try again.");
                });
            }
        }
    }

    /// <summary>Ids of <paramref name="presentations"/> as a set, for scope filtering.</summary>
    private static HashSet<int> PresentationIdSet(List<PresentationEntity> presentations)
    {
        // The set is sized to the list up front.
        var ids = new HashSet<int>(presentations.Count);
        foreach (var presentation in presentations)
        {
            ids.Add(presentation.Id);
        }

        return ids;
    }

    /// <summary>Keep only results whose id is in <paramref name="allowed"/>.</summary>
    private static List<PresentationEntity> FilterByAllowedIds(
        List<PresentationEntity> results,
        HashSet<int> allowed)
    {
        // An empty allowed set returns a new empty list without scanning.
        if (allowed.Count == 0)
        {
            return new List<PresentationEntity>();
        }

        // Capacity is the smaller of the two counts, and results keep their original order.
        var filtered = new List<PresentationEntity>(Math.Min(results.Count, allowed.Count));
        foreach (var result in results)
        {
            if (allowed.Contains(result.Id))
            {
                filtered.Add(result);
            }
        }

        return filtered;
    }

    private void ApplySearchResults(List<PresentationEntity> results)
    {
        // Reuse the existing card view-model for presentations already in the grid.
        var existing = _cardsById;
        var cards = new List<PresentationCardViewModel>(results.Count);
        foreach (var p in results)
        {
            // The label filter is applied here, so labelled-out presentations never get a card.
            if (!LabelFilter.Allows(p.Id))
            {
                continue;
            }

            // Existing cards are rebound to the fresh entity and updated from the live download
            // state, which is the default value when the orchestrator holds none.
            if (existing.TryGetValue(p.Id, out var card))
            {
                card.RebindEntity(p);
                _orchestrator.DownloadStates.TryGetValue(p.Id, out var liveState);
                card.UpdateFromState(liveState);
                StampStagedBanner(card);
                cards.Add(card);
            }
            else
            {
                _orchestrator.DownloadStates.TryGetValue(p.Id, out var liveState);
                var fresh = new PresentationCardViewModel(p, liveState);
                StampStagedBanner(fresh);
                cards.Add(fresh);
            }
        }

        // The collection is replaced and the id map rebuilt from the shown cards only; folders are
        // emptied because search results list presentations only.
        Presentations = new ObservableCollection<PresentationCardViewModel>(cards);
        _cardsById = MapCardsById(cards);
        Folders = new ObservableCollection<FolderEntity>();
        RefreshHasDownloadableContent();
        OnPropertyChanged(nameof(HasFolders));
    }

    /// <summary>Record a local search event when the server did not supply one.</summary>
    private async Task RecordLocalGridSearchEventAsync(
        string trimmedQuery,
        int hitCount,
        List<int> resultIds,
        CancellationToken ct)
    {
        // When the helper declines to record, the context is cleared and no event is inserted.
        if (!PresentationSearchAnalytics.ShouldRecordLocalSearchEvent(trimmedQuery, 1, presentationsIncluded: true))
        {
            ClearSearchAnalyticsContext();
            return;
        }

        var evt = PresentationSearchAnalytics.MakeLocalSearchEvent(trimmedQuery, hitCount, resultIds);
        // The context is set before the insert, so it stays in place even if the insert is
        // canceled or fails.
        _activeSearchEventUuid = evt.Uuid;
        _activeSearchQuery = trimmedQuery;
        _activeResultPresentationIds = resultIds;

        await _searchAnalytics.InsertEventAsync(evt, ct).ConfigureAwait(false);
    }

    private void ClearSearchAnalyticsContext()
    {
        _activeSearchEventUuid = null;
        _activeSearchQuery = null;
        _activeResultPresentationIds = new List<int>();
    }

    /// <summary>
    /// Called after a presentation is successfully opened — records the search-click attribution
    /// if this open came from an active search result.
    /// </summary>
    public void RecordOpenFromSearch(int presentationId)
    {
        // The query falls back to SearchText when no search is active; the attribution call is not
        // awaited.
        var context = new PresentationSearchAnalytics.OpenFromSearchContext
        {
            HasSearchQuery = PresentationSearchAnalytics.HasActiveSearchQuery(SearchText, _activeSearchQuery),
            SearchEventUuid = _activeSearchEventUuid,
            PresentationId = presentationId,
            Query = _activeSearchQuery ?? SearchText,
            ResultIds = _activeResultPresentationIds,
        };

        _ = _searchAnalytics.RecordOpenFromSearchIfNeededAsync(context);
    }

    public void HandleRemoteTeamChanged(TeamChangedEventArgs e)
    {
        _logger.LogInformation(
            "Content remote team change {OldTeamId} → {NewTeamId} ({TeamName})",
            e.PreviousTeamId,
            e.NewTeamId,
            e.NewTeamName);
        // The flag is set before the catalog is cleared.
        _awaitingTeamCatalogPaint = true;
        // The clear always runs on the dispatcher thread: directly when already there, otherwise
        // through Invoke, which blocks the caller until it finishes.
        if (_dispatcher.CheckAccess())
        {
            ClearStaleCatalogForTeamChange();
        }
        else
        {
            _dispatcher.Invoke(ClearStaleCatalogForTeamChange);
        }
    }

}
