/*
 * Backs the detail screen for one email list. InitializeAsync may sync the list and its
 * subscribers through the service, then ReloadLocalAsync reads the stored list and a small
 * subscriber preview and applies them on the UI dispatcher. The edit, copy and delete actions
 * validate input where needed, set IsMutating while they run, and report failures through
 * SetError. A static set of list ids, shared by every instance, records which lists have been
 * synced, so repeat visits read only local data. NotifyChrome raises change events for derived
 * properties that the generated setters do not cover.
 */
using System.Collections.ObjectModel;
using System.Threading;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public sealed partial class EmailListDetailViewModel : BaseViewModel
{
    private readonly EmailListDataService _service;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<EmailListDetailViewModel> _logger;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    /// <summary>
    /// Each InitializeAsync or refresh cancels the previous source before replacing it, so at most
    /// the latest sync keeps a live token. CancelSubscriberSync cancels whichever source is
    /// current.
    /// </summary>
    private CancellationTokenSource? _syncCts;

    // Lists whose ContactList scope was fetched in this session — skip repeat visits (manual refresh still works).
    private static readonly HashSet<int> FullyLoadedListIds = new();
    /// <summary>
    /// Every access to FullyLoadedListIds takes this lock, because the set is static and is touched
    /// after awaits.
    /// </summary>
    private static readonly object FullyLoadedGate = new();

    [ObservableProperty]
    private EmailListEntity _list = null!;

    [ObservableProperty]
    private ObservableCollection<MailcoachSubscriberEntity> _previewMembers = new();

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _editName = string.Empty;

    [ObservableProperty]
    private string _editDescription = string.Empty;

    [ObservableProperty]
    private string? _editNameError;

    [ObservableProperty]
    private string _copyName = string.Empty;

    [ObservableProperty]
    private string? _copyNameError;

    [ObservableProperty]
    private bool _isMutating;

    [ObservableProperty]
    private bool _isOffline;

    public int ListId { get; private set; }

    public string NameLengthHint => "Name must be 5–100 characters.";
    public bool HasPreview => PreviewMembers.Count > 0;
    /// <summary>
    /// This depends on both IsLoading and the preview, so it is raised from OnIsLoadingChanged and
    /// from ReloadLocalAsync.
    /// </summary>
    public bool ShowPreviewEmpty => !IsLoading && !HasPreview;
    public bool HasMemberCount => (List?.SubscriberCount ?? 0) > 0;
    public string MemberCountText => List?.ActiveContactsValue ?? string.Empty;
    public bool IsOnline => !IsOffline;
    /// <summary>
    /// This turns false while offline or while an edit, copy or delete is running. NotifyChrome
    /// re-raises it whenever IsOffline or IsMutating changes.
    /// </summary>
    public bool CanMutate => IsOnline && !IsMutating;
    public string TypeLabel => List?.TypeLabel ?? "My list";
    public bool ShowPromotionHint => List?.IsAutomatic == true;

    public EmailListDetailViewModel(
        EmailListDataService service,
        IConnectivityService connectivity,
        ILogger<EmailListDetailViewModel> logger,
        System.Windows.Threading.Dispatcher dispatcher)
    {
        _service = service;
        _connectivity = connectivity;
        _logger = logger;
        _dispatcher = dispatcher;
        // The starting offline state comes from the connectivity service. Later changes are queued
        // onto the dispatcher before any bound property is touched.
        _connectivity.ConnectivityChanged += OnConnectivityChanged;
        IsOffline = !_connectivity.IsConnected;
    }

    private void OnConnectivityChanged(object? sender, bool online)
    {
        _dispatcher.InvokeAsync(() =>
        {
            IsOffline = !online;
            NotifyChrome();
        });
    }

    public async Task InitializeAsync(int listId, bool localOnly = false, CancellationToken ct = default)
    {
        ListId = listId;
        IsLoading = true;
        // Here the offline flag is taken from the data service's IsOnline, not from the
        // connectivity service.
        IsOffline = !_service.IsOnline;
        ClearError();
        NotifyChrome();
        try
        {
            _syncCts?.Cancel();
            // The linked source lets either the caller's token or a later sync cancel this one.
            _syncCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            var token = _syncCts.Token;

            var alreadyLoaded = false;
            lock (FullyLoadedGate)
                alreadyLoaded = FullyLoadedListIds.Contains(listId);

            // For example, the first visit to list 7 with localOnly false syncs it. A second visit
            // finds 7 in the set and only reads local data. When offline, the sync is skipped and
            // no error is set.
            var shouldSync = !localOnly && !alreadyLoaded;
            var syncFailed = false;
            if (shouldSync && _service.IsOnline)
            {
                try
                {
                    await _service.SyncListAsync(listId, token);
                    await _service.SyncSubscribersAsync(listId, token);
                    // The id is added only after both syncs succeed, so a failed or canceled sync
                    // is retried on the next visit.
                    lock (FullyLoadedGate)
                        FullyLoadedListIds.Add(listId);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    syncFailed = true;
                    _logger.LogWarning(ex, "Detail sync failed for list {ListId}", listId);
                }
            }

            // The reload runs whether the sync was skipped, succeeded or failed, so stored data is
            // shown either way. The error is set after the reload.
            await ReloadLocalAsync(token);

            if (syncFailed)
                SetError(UserFacingNetworkMessage.CouldNotRefresh);
        }
        finally
        {
            IsLoading = false;
            NotifyChrome();
        }
    }

    [RelayCommand]
    private async Task RefreshSubscribersAsync()
    {
        if (!_service.IsOnline)
        {
            SetError("Connect to refresh contacts on this list.");
            return;
        }

        IsLoading = true;
        ClearError();
        try
        {
            _syncCts?.Cancel();
            // Unlike InitializeAsync, this source is not linked to any caller token.
            _syncCts = new CancellationTokenSource();
            var token = _syncCts.Token;
            await _service.SyncSubscribersAsync(ListId, token);
            // The list is marked as loaded even though only subscribers were synced here, not the
            // list record itself.
            lock (FullyLoadedGate)
                FullyLoadedListIds.Add(ListId);
            await ReloadLocalAsync(token);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            TrySetNetworkError(ex, _logger, UserFacingNetworkMessage.CouldNotRefresh, "Refresh subscribers failed");
            // The reload takes no token, so local data still loads after the failed network call.
            await ReloadLocalAsync();
        }
        finally
        {
            IsLoading = false;
        }
    }

    public void CancelSubscriberSync() => _syncCts?.Cancel();

    public async Task ReloadLocalAsync(CancellationToken ct = default)
    {
        var list = await _service.GetListAsync(ListId, ct);
        // The preview is capped at five subscribers.
        var preview = await _service.GetSubscribersAsync(ListId, null, 5, ct);

        await _dispatcher.InvokeAsync(() =>
        {
            // List can be set to null when no row is found. The derived properties use
            // null-conditional access for that case.
            List = list!;
            Title = list?.Name ?? "Email List";
            EditName = list?.Name ?? "";
            EditDescription = list?.EmailListDescription ?? "";
            // For example, a list named "Newsletter" gives the copy name "Newsletter - COPY".
            CopyName = list == null ? "" : list.Name + " - COPY";
            PreviewMembers = new ObservableCollection<MailcoachSubscriberEntity>(preview);
            // A change to List triggers only NotifyChrome, so these four dependent properties are
            // raised here explicitly.
            OnPropertyChanged(nameof(HasPreview));
            OnPropertyChanged(nameof(ShowPreviewEmpty));
            OnPropertyChanged(nameof(HasMemberCount));
            OnPropertyChanged(nameof(MemberCountText));
        });
    }

    [RelayCommand]
    private async Task SaveEditAsync()
    {
        EditNameError = null;
        var v = EmailListNameValidator.Validate(EditName);
        // An invalid name returns before IsMutating is set, so no request is sent.
        if (!v.IsValid)
        {
            EditNameError = v.ErrorMessage;
            return;
        }

        IsMutating = true;
        NotifyChrome();
        try
        {
            await _service.UpdateListAsync(ListId, EditName, EditDescription);
            await ReloadLocalAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Update list failed");
            SetError(ex.Message);
        }
        finally
        {
            IsMutating = false;
            NotifyChrome();
        }
    }

    public async Task<int?> CopyListAndGetIdAsync()
    {
        CopyNameError = null;
        var v = EmailListNameValidator.Validate(CopyName);
        if (!v.IsValid)
        {
            CopyNameError = v.ErrorMessage;
            return null;
        }

        IsMutating = true;
        NotifyChrome();
        try
        {
            var copy = await _service.CopyListAsync(ListId, CopyName);
            lock (FullyLoadedGate)
                FullyLoadedListIds.Add(copy.Id);
            // A null return means either a validation failure, shown in CopyNameError, or a
            // service failure, shown through SetError.
            return copy.Id;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Copy list failed");
            SetError(ex.Message);
            return null;
        }
        finally
        {
            IsMutating = false;
            NotifyChrome();
        }
    }

    [RelayCommand]
    private async Task DeleteListAsync()
    {
        IsMutating = true;
        NotifyChrome();
        try
        {
            await _service.DeleteListAsync(ListId);
            lock (FullyLoadedGate)
                FullyLoadedListIds.Remove(ListId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Delete list failed");
            SetError(ex.Message);
            // The exception is rethrown after logging and setting the error, so the caller sees
            // the failure. The finally block still clears IsMutating.
            throw;
        }
        finally
        {
            IsMutating = false;
            NotifyChrome();
        }
    }

    /// <summary>
    /// These partial hooks are generated by ObservableProperty and run after each value changes.
    /// </summary>
    partial void OnListChanged(EmailListEntity value) => NotifyChrome();

    partial void OnIsLoadingChanged(bool value) => OnPropertyChanged(nameof(ShowPreviewEmpty));

    partial void OnIsMutatingChanged(bool value) => NotifyChrome();

    partial void OnIsOfflineChanged(bool value) => NotifyChrome();

    /// <summary>
    /// Every derived flag shown here reads List, IsOffline or IsMutating, so these four are raised
    /// together whenever any of those changes.
    /// </summary>
    private void NotifyChrome()
    {
        OnPropertyChanged(nameof(IsOnline));
        OnPropertyChanged(nameof(CanMutate));
        OnPropertyChanged(nameof(TypeLabel));
        OnPropertyChanged(nameof(ShowPromotionHint));
    }
}
