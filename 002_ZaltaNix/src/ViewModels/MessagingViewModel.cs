/*
 * Keeps an in-memory list of every conversation entity and projects a name-filtered list of row
 * items into an observable collection for the view. Initialization loads stored conversations
 * first and then syncs with the server; when the sync reports failure it falls back to stored rows
 * and sets an error message. Every change to the full list or the search text goes through
 * RebuildVisible. That method reapplies the filter, replaces the visible rows while keeping the
 * selected conversation by id, and recomputes the loading, empty and no-match flags. Search typing
 * is debounced before the rebuild runs on the dispatcher.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Models.Messaging;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;
using System.Windows.Threading;

namespace ZaltaNix.ViewModels;

public sealed partial class MessagingViewModel : BaseViewModel
{
    /// <summary>
    /// Delay passed to the debouncer each time the search text changes.
    /// </summary>
    private const int SearchDebounceMs = 250;

    private readonly MessagingService _service;
    private readonly ILogger<MessagingViewModel> _logger;
    private readonly Dispatcher _dispatcher;
    private readonly SearchDebouncer _searchDebounce = new();
    /// <summary>
    /// Set only after the first server refresh finishes on the dispatcher; until then local loads
    /// always raise the loading overlay.
    /// </summary>
    private bool _hasCompletedInitialLoad;

    public static string EmptyListTitle => Strings.Messaging_Empty_Title;

    public static string EmptyListMessage => Strings.Messaging_Empty_Message;

    public static string SelectTitle => Strings.Messaging_Select_Title;

    public static string SelectMessage => Strings.Messaging_Select_Message;

    [ObservableProperty]
    private ObservableCollection<ConversationRowItem> _conversations = new();

    [ObservableProperty]
    private ConversationRowItem? _selectedConversation;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isEmpty;

    [ObservableProperty]
    private bool _showEmpty;

    [ObservableProperty]
    private bool _showNoSearchMatches;

    [ObservableProperty]
    private bool _showLoadingOverlay;

    [ObservableProperty]
    private bool _showList;

    /// <summary>
    /// True while MarkLocallyRead swaps a row, and whenever the collection replace helper sets it
    /// through its setter callback.
    /// </summary>
    public bool SuppressSelectionSync { get; private set; }

    /// <summary>
    /// Unfiltered, timestamp-ordered source list; Conversations holds only the rows whose contact
    /// name matches the search.
    /// </summary>
    private List<SinchConversationEntity> _all = new();

    public MessagingViewModel(
        MessagingService service,
        ILogger<MessagingViewModel> logger,
        Dispatcher dispatcher)
    {
        _service = service;
        _logger = logger;
        _dispatcher = dispatcher;
        Title = "Text Messages";
    }

    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // Local load runs first, so when stored rows exist the server refresh sees a non-empty
        // list and does not raise the overlay.
        await LoadLocalAsync(ct);
        await RefreshFromServerAsync(ct);
    }

    [RelayCommand]
    private async Task RefreshAsync() => await RefreshFromServerAsync();

    public void Upsert(SinchConversationEntity entity)
    {
        // A known id is replaced in place, and a new one is put at the front;
        // MoveToLastMessageOrder then moves it to its timestamp slot.
        var idx = _all.FindIndex(c => c.Id == entity.Id);
        if (idx >= 0)
            _all[idx] = entity;
        else
            _all.Insert(0, entity);

        MoveToLastMessageOrder(entity);
        // Passing the upserted id as keepId makes RebuildVisible select this conversation, even
        // when the search filter hides it.
        var keepId = entity.Id;
        RebuildVisible(keepId);
    }

    /// <summary>
    /// Clear unread styling immediately when a thread is opened.
    /// </summary>
    public void MarkLocallyRead(int conversationId)
    {
        var entity = _all.Find(c => c.Id == conversationId);
        // Skipping conversations that are already clean avoids a needless row swap and selection
        // reassignment.
        if (entity == null || (entity.IsRead && entity.UnreadCount == 0))
            return;

        entity.IsRead = true;
        entity.UnreadCount = 0;

        var idx = IndexOfVisible(conversationId);
        // A fresh row object replaces the old one rather than changing it, so the collection
        // raises a replace notification.
        var row = new ConversationRowItem(entity);
        SuppressSelectionSync = true;
        try
        {
            if (idx >= 0)
                Conversations[idx] = row;

            // When the selected thread is filtered out (idx is -1), the selection takes the
            // detached new row.
            if (SelectedConversation?.Id == conversationId)
                SelectedConversation = idx >= 0 ? Conversations[idx] : row;
        }
        finally
        {
            SuppressSelectionSync = false;
        }
    }

    public void Select(SinchConversationEntity entity)
    {
        Upsert(entity);
        var idx = IndexOfVisible(entity.Id);
        // Upsert has already selected a row; this step reassigns it from the visible list when the
        // conversation is visible.
        SelectedConversation = idx >= 0
            ? Conversations[idx]
            : new ConversationRowItem(entity);
    }

    partial void OnSearchTextChanged(string value)
    {
        _searchDebounce.Schedule(SearchDebounceMs);
        // Started without awaiting; a wait that DebounceSearchAsync finds superseded returns false
        // and rebuilds nothing.
        _ = DebounceSearchAsync();
    }

    private async Task DebounceSearchAsync()
    {
        if (!await _searchDebounce.WaitAsync().ConfigureAwait(true))
            return;

        // The rebuild keeps the current selection by id while the filter changes.
        await _dispatcher.InvokeAsync(() => RebuildVisible(SelectedConversation?.Id));
    }

    private async Task LoadLocalAsync(CancellationToken ct)
    {
        if (!_hasCompletedInitialLoad)
        {
            IsLoading = true;
            ShowLoadingOverlay = true;
        }

        ClearError();

        try
        {
            var rows = await _service.GetConversationsAsync(ct).ConfigureAwait(true);
            ReplaceAll(rows);
        }
        catch (Exception ex)
        {
            // On failure _all is left as it was, and the finally block still clears the loading
            // state.
            TrySetNetworkError(ex, _logger, UserFacingNetworkMessage.GenericNetwork, "Load local conversations failed");
        }
        finally
        {
            IsLoading = false;
            ApplyEmptyFlags();
        }
    }

    private async Task RefreshFromServerAsync(CancellationToken ct = default)
    {
        if (!_hasCompletedInitialLoad && Conversations.Count == 0)
        {
            IsLoading = true;
            ShowLoadingOverlay = true;
        }

        ClearError();

        try
        {
            var (ok, items) = await _service.SyncConversationsAsync(ct).ConfigureAwait(true);
            // A failed sync falls back to the stored conversations, so the list still shows data.
            if (!ok)
                items = await _service.GetConversationsAsync(ct).ConfigureAwait(true);

            await _dispatcher.InvokeAsync(() =>
            {
                ReplaceAll(items);
                _hasCompletedInitialLoad = true;
                // For example, a failed sync with no stored rows reports GenericNetwork, while one
                // with three stored rows reports CouldNotRefresh.
                if (!ok)
                    SetError(items.Count == 0
                        ? UserFacingNetworkMessage.GenericNetwork
                        : UserFacingNetworkMessage.CouldNotRefresh);
            });
        }
        catch (Exception ex)
        {
            await _dispatcher.InvokeAsync(() =>
                TrySetNetworkError(ex, _logger, UserFacingNetworkMessage.GenericNetwork, "Refresh conversations failed"));
        }
        finally
        {
            await _dispatcher.InvokeAsync(() =>
            {
                IsLoading = false;
                ApplyEmptyFlags();
            });
        }
    }

    private void ReplaceAll(List<SinchConversationEntity> items)
    {
        // The id is read before _all changes, so the selection can be restored against the new
        // data.
        var keepId = SelectedConversation?.Id;
        _all = items;
        RebuildVisible(keepId);
    }

    private void RebuildVisible(int? keepId)
    {
        var q = SearchText.Trim();
        var candidates = new List<ConversationRowItem>(_all.Count);
        foreach (var c in _all)
        {
            if (ConversationDisplay.MatchesName(c.ContactName, q))
                candidates.Add(new ConversationRowItem(c));
        }

        var match = ObservableCollectionReplace.Replace(
            Conversations,
            candidates,
            static r => r.Id,
            keepId,
            value => SuppressSelectionSync = value);

        // With no kept id the selection is left untouched.
        if (keepId.HasValue)
        {
            if (match != null)
            {
                SelectedConversation = match;
            }
            else
            {
                // If the kept conversation is filtered out but still present, it stays selected as
                // a detached row; if it is gone from _all, the selection is cleared.
                var id = keepId.Value;
                var entity = _all.Find(c => c.Id == id);
                SelectedConversation = entity == null ? null : new ConversationRowItem(entity);
            }
        }

        ApplyEmptyFlags();
    }

    private void MoveToLastMessageOrder(SinchConversationEntity entity)
    {
        var from = _all.FindIndex(c => c.Id == entity.Id);
        if (from < 0)
            return;

        // A missing timestamp counts as the earliest, so such conversations sink below every dated
        // one.
        var lastMoment = entity.LastMessageAt ?? DateTime.MinValue;
        var insertAt = 0;
        // Counting the others that are strictly newer gives the target index. For example, with
        // others at 10:00, 9:00 and 8:00 and the entity at 9:30, insertAt is 1; on equal times the
        // entity goes ahead of the others.
        for (var i = 0; i < _all.Count; i++)
        {
            if (_all[i].Id == entity.Id)
                continue;
            var other = _all[i].LastMessageAt ?? DateTime.MinValue;
            if (other > lastMoment)
                insertAt++;
        }

        if (insertAt == from)
            return;

        // insertAt counts the others only, so it is already the slot in the list without the entity.
        _all.RemoveAt(from);
        _all.Insert(insertAt, entity);
    }

    private int IndexOfVisible(int id)
    {
        for (var i = 0; i < Conversations.Count; i++)
        {
            if (Conversations[i].Id == id)
                return i;
        }

        return -1;
    }

    private void ApplyEmptyFlags()
    {
        var pane = ListPaneState.Compute(
            IsLoading,
            totalCount: _all.Count,
            visibleCount: Conversations.Count,
            hasCompletedInitialLoad: _hasCompletedInitialLoad);

        // IsEmpty reflects the full list, while the pane flags also weigh how many rows the filter
        // shows.
        IsEmpty = _all.Count == 0;
        ShowLoadingOverlay = pane.ShowLoadingOverlay;
        ShowEmpty = pane.ShowEmpty;
        ShowNoSearchMatches = pane.ShowNoSearchMatches;
        ShowList = pane.ShowList;
    }
}
