/*
 * Shows and edits the subscribers of one email list. InitializeAsync syncs subscribers from the
 * server when the service is online, then ReloadAsync reads the list and its subscribers through
 * the data service and publishes them on the dispatcher. The remove and add commands set
 * IsMutating, call the service, show a success message and reload. Typing in either search box
 * schedules a debounced reload of members or of eligible contacts. Connectivity events, flag
 * changes and mutations all end in NotifyState, which raises change notifications for the computed
 * properties.
 */
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Data.Entities;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace ZaltaNix.ViewModels;

/// <summary>
/// Dedicated screen for viewing and managing contacts subscribed to one email list.
/// </summary>
public sealed partial class EmailListMembersViewModel : BaseViewModel
{
    /// <summary>
    /// Delay in milliseconds used by both search boxes before a query runs.
    /// </summary>
    private const int SearchDebounceMs = 250;

    private readonly EmailListDataService _service;
    private readonly IConnectivityService _connectivity;
    private readonly ITransientSuccessFeedback _successFeedback;
    private readonly ILogger<EmailListMembersViewModel> _logger;
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// Cancelled at the start of each InitializeAsync, so a newer initialize supersedes a sync
    /// still in flight.
    /// </summary>
    private CancellationTokenSource? _syncCts;
    private CancellationTokenSource? _reloadCts;
    /// <summary>
    /// Each search box has its own debouncer instance, so scheduling one leaves the other's state
    /// alone.
    /// </summary>
    private readonly SearchDebouncer _searchDebounce = new();
    private readonly SearchDebouncer _contactSearchDebounce = new();

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private bool _noResults;
    [ObservableProperty] private bool _isSelectMode;
    [ObservableProperty] private bool _isMutating;
    [ObservableProperty] private EmailListEntity? _list;
    [ObservableProperty] private bool _isOffline;

    public int ListId { get; private set; }

    [ObservableProperty] private ObservableCollection<MailcoachSubscriberEntity> _members = [];
    [ObservableProperty] private ObservableCollection<UserContactEntity> _eligibleContacts = [];
    [ObservableProperty] private ObservableCollection<MailcoachSubscriberEntity> _selectedMembers = [];
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string _contactSearchText = string.Empty;

    /// <summary>
    /// True only when loading has finished and the result set is neither empty nor an empty search.
    /// </summary>
    public bool ShowList => !IsLoading && !IsEmpty && !NoResults;

    public bool IsOnline => !IsOffline;

    public bool CanAddPeople => IsOnline && !IsMutating;

    /// <summary>
    /// In select mode the button reads Cancel and is blocked only by a running mutation, so the
    /// user can leave select mode while offline. Entering select mode also needs a connection and
    /// at least one member.
    /// </summary>
    public bool CanToggleSelectMode => IsSelectMode ? !IsMutating : IsOnline && Members.Count > 0 && !IsMutating;

    public bool CanRemoveSelected => IsSelectMode && SelectedMembers.Count > 0 && IsOnline && !IsMutating;

    public int SelectedCount => SelectedMembers.Count;

    public string SelectModeButtonLabel => IsSelectMode ? "Cancel" : "Select";

    public SelectionMode ListSelectionMode =>
        IsSelectMode ? SelectionMode.Multiple : SelectionMode.Single;

    public EmailListMembersViewModel(
        EmailListDataService service,
        IConnectivityService connectivity,
        ITransientSuccessFeedback successFeedback,
        ILogger<EmailListMembersViewModel> logger,
        Dispatcher dispatcher)
    {
        _service = service;
        _connectivity = connectivity;
        _successFeedback = successFeedback;
        _logger = logger;
        _dispatcher = dispatcher;
        // The initial offline flag comes from the connectivity service, but InitializeAsync later
        // overwrites it from the data service.
        _connectivity.ConnectivityChanged += OnConnectivityChanged;
        IsOffline = !_connectivity.IsConnected;
    }

    private void OnConnectivityChanged(object? sender, bool online)
    {
        // The event may arrive on another thread, so the state change is queued on the dispatcher
        // and not awaited. Removal needs a connection, so going offline in select mode leaves it
        // and drops the selection.
        _ = _dispatcher.InvokeAsync(() =>
        {
            IsOffline = !online;
            if (!online && IsSelectMode)
            {
                IsSelectMode = false;
                SelectedMembers = [];
            }

            NotifyState();
        });
    }

    public async Task InitializeAsync(int listId, CancellationToken ct = default)
    {
        ListId = listId;
        IsLoading = true;
        IsOffline = !_service.IsOnline;
        ClearError();
        NotifyState();

        try
        {
            // Cancels the previous sync before the new source replaces it. The linked source also
            // lets the caller's token cancel both the sync and the reload.
            _syncCts?.Cancel();
            _syncCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            var token = _syncCts.Token;

            var syncFailed = false;
            if (_service.IsOnline)
            {
                try
                {
                    await _service.SyncSubscribersAsync(listId, token);
                }
                catch (OperationCanceledException)
                {
                    // Superseded or view closed — do not show sync error.
                }
                catch (Exception ex)
                {
                    // A sync failure is logged but does not stop the reload, so whatever the
                    // service returns locally is still shown. The error appears only after that
                    // reload.
                    syncFailed = true;
                    _logger.LogWarning(ex, "Members sync failed");
                }
            }

            await ReloadAsync(token);
            if (syncFailed)
            {
                SetError(UserFacingNetworkMessage.CouldNotRefresh);
            }
        }
        finally
        {
            // Runs even if the reload throws, so the loading indicator never stays on.
            IsLoading = false;
            NotifyState();
        }
    }

    [RelayCommand]
    private void ToggleSelectMode()
    {
        // Entering select mode needs a connection, but leaving it is always allowed.
        if (!IsOnline && !IsSelectMode)
        {
            return;
        }

        IsSelectMode = !IsSelectMode;
        // Toggling in either direction starts with an empty selection.
        SelectedMembers = [];
        NotifyState();
    }

    /// <summary>Keeps ViewModel selection in sync when the WPF list is in multi-select mode.</summary>
    public void SyncSelectionFromList(System.Collections.Generic.IEnumerable<MailcoachSubscriberEntity> selected)
    {
        // Replaces the collection instead of editing it. NotifyState then refreshes SelectedCount
        // and CanRemoveSelected.
        SelectedMembers = new ObservableCollection<MailcoachSubscriberEntity>(selected);
        NotifyState();
    }

    [RelayCommand]
    private async Task RemoveSelectedAsync()
    {
        if (SelectedMembers.Count == 0 || !IsOnline)
        {
            return;
        }

        // Captured before the reload clears SelectedMembers. With three selected, the message
        // reads "Removed 3 people."
        var count = SelectedMembers.Count;
        IsMutating = true;
        NotifyState();
        try
        {
            var ids = SelectedMembers.Select(m => m.Id).ToList();
            await _service.RemoveSubscribersAsync(ListId, ids);
            _successFeedback.ShowSuccess(count == 1 ? "Removed 1 person." : $"Removed {count} people.");
            // Select mode is left before the reload, which also empties the selection.
            IsSelectMode = false;
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            TrySetNetworkError(ex, _logger, "Could not remove subscribers.", "Remove subscribers failed");
        }
        finally
        {
            IsMutating = false;
            NotifyState();
        }
    }

    [RelayCommand]
    private async Task RemoveOneAsync(MailcoachSubscriberEntity? member)
    {
        if (member is null || !IsOnline)
        {
            return;
        }

        IsMutating = true;
        NotifyState();
        try
        {
            // Uses the same service call as bulk removal, with a one-item id list.
            await _service.RemoveSubscribersAsync(ListId, [member.Id]);
            _successFeedback.ShowSuccess("Removed from list.");
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            TrySetNetworkError(ex, _logger, "Could not remove subscriber.", "Remove subscriber failed");
        }
        finally
        {
            IsMutating = false;
            NotifyState();
        }
    }

    [RelayCommand]
    private async Task LoadEligibleContactsAsync()
    {
        try
        {
            // Fetches at most 100 contacts filtered by the current contact search text. This path
            // does not touch IsLoading or IsMutating.
            var rows = await _service.GetEligibleContactsAsync(ListId, ContactSearchText, 100);
            // Assigned on the dispatcher because a caller may reach this point off the UI thread.
            await _dispatcher.InvokeAsync(() =>
            {
                EligibleContacts = new ObservableCollection<UserContactEntity>(rows);
            });
        }
        catch (Exception ex)
        {
            TrySetNetworkError(ex, _logger, "Could not load contacts.", "Load eligible contacts failed");
        }
    }

    [RelayCommand]
    private async Task AddContactsAsync(System.Collections.Generic.IList<object>? selected)
    {
        if (selected is null || selected.Count == 0 || !IsOnline)
        {
            return;
        }

        // WPF selections arrive as objects. Items that are not contacts are skipped and duplicate
        // ids are removed. If none remain, the method returns before setting IsMutating.
        var ids = selected.OfType<UserContactEntity>().Select(c => c.Id).Distinct().ToList();
        if (ids.Count == 0)
        {
            return;
        }

        IsMutating = true;
        NotifyState();
        try
        {
            var result = await _service.AddContactsAsync(ListId, ids, default, true);
            // A blank service message falls back to counts. For example, 2 new and 1 existing
            // gives "Added 2 new; 1 already on list."
            var message = string.IsNullOrWhiteSpace(result.Message)
                ? $"Added {result.NewSubscribers} new; {result.ExistingSubscribers} already on list."
                : result.Message;
            _successFeedback.ShowSuccess(message);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            TrySetNetworkError(ex, _logger, "Could not add contacts.", "Add contacts failed");
        }
        finally
        {
            IsMutating = false;
            NotifyState();
        }
    }

    private async Task ReloadAsync(CancellationToken ct = default)
    {
        // The token from Replace is checked again on the dispatcher, so results whose token was
        // cancelled in the meantime are dropped.
        var token = SearchDebouncer.Replace(ref _reloadCts, ct);
        try
        {
            var list = await _service.GetListAsync(ListId, token);
            var rows = await _service.GetSubscribersAsync(ListId, SearchText, null, token);

            await _dispatcher.InvokeAsync(() =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                List = list;
                // A missing list entity falls back to the generic title.
                Title = list is null ? "Contacts on this List" : list.Name;
                Members = new ObservableCollection<MailcoachSubscriberEntity>(rows);

                var hasRows = Members.Count > 0;
                var hasSearch = !string.IsNullOrWhiteSpace(SearchText);
                // Counts are passed as both visible and total, so the pane state reflects only
                // whether this local result set is empty.
                var pane = ListPaneState.Compute(
                    isLoading: false,
                    totalCount: Members.Count,
                    visibleCount: Members.Count);
                // Zero rows splits into two states. With search text, say "ann", NoResults is set.
                // With no search text, IsEmpty is set instead.
                IsEmpty = pane.ShowEmpty && !hasSearch;
                NoResults = pane.ShowEmpty && hasSearch;
                // Each reload drops the selection, because the old items are no longer in the new
                // Members collection.
                SelectedMembers = [];
                // An empty list cannot stay in select mode, since CanToggleSelectMode would never
                // allow entering it.
                if (!hasRows && IsSelectMode)
                {
                    IsSelectMode = false;
                }

                NotifyState();
            });
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task DebouncedMemberSearchAsync(CancellationToken token)
    {
        // A false result from WaitAsync ends the call without reloading.
        if (!await _searchDebounce.WaitAsync().ConfigureAwait(true))
        {
            return;
        }

        // Passes on the token that Schedule returned for this keystroke.
        await ReloadAsync(token);
    }

    private async Task DebouncedContactSearchAsync()
    {
        if (!await _contactSearchDebounce.WaitAsync().ConfigureAwait(true))
        {
            return;
        }

        await LoadEligibleContactsAsync();
    }

    /// <summary>
    /// The computed properties have no backing fields, so every state change must call this to
    /// refresh the bindings.
    /// </summary>
    private void NotifyState()
    {
        OnPropertyChanged(nameof(ShowList));
        OnPropertyChanged(nameof(CanRemoveSelected));
        OnPropertyChanged(nameof(IsOnline));
        OnPropertyChanged(nameof(CanAddPeople));
        OnPropertyChanged(nameof(CanToggleSelectMode));
        OnPropertyChanged(nameof(SelectModeButtonLabel));
        OnPropertyChanged(nameof(SelectedCount));
        OnPropertyChanged(nameof(ListSelectionMode));
    }

    partial void OnSearchTextChanged(string value)
    {
        // Each change schedules a new wait and starts a search that is not awaited.
        var token = _searchDebounce.Schedule(SearchDebounceMs);
        _ = DebouncedMemberSearchAsync(token);
    }

    partial void OnContactSearchTextChanged(string value)
    {
        // The scheduled token is discarded, and the contact load that follows runs without
        // cancellation.
        _ = _contactSearchDebounce.Schedule(SearchDebounceMs);
        _ = DebouncedContactSearchAsync();
    }

    /// <summary>
    /// Each flag below feeds at least one computed property, so a change re-raises them all.
    /// </summary>
    partial void OnIsEmptyChanged(bool value) => NotifyState();

    partial void OnNoResultsChanged(bool value) => NotifyState();

    partial void OnIsSelectModeChanged(bool value) => NotifyState();

    partial void OnIsMutatingChanged(bool value) => NotifyState();

    partial void OnIsOfflineChanged(bool value) => NotifyState();
}
