/*
 * Loads email lists, optionally syncing them from the service first, and keeps the full set in
 * _allLists. A search text and a type tab filter that set into the bound Lists collection.
 * LoadAsync is the one load path, used by initialize, database reload, refresh and after a create.
 * A load whose token is cancelled before it commits drops its results. ApplyFilter runs after each
 * load, after debounced search edits and on tab changes, and picks the content state that the
 * Show* properties expose. NotifyState re-raises every computed property, because none of them
 * raise change events on their own.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

/// <summary>
///     Email lists master list: browse cached lists, filter them locally, and create lists.
/// </summary>
public sealed partial class EmailListsViewModel : BaseViewModel
{
    /// <summary>
    /// Delay in milliseconds that each SearchText change passes to the debouncer before filtering
    /// is attempted.
    /// </summary>
    private const int SearchDebounceMs = 250;

    /// <summary>
    /// Which single thing the content area shows; the Show* properties pair it with IsLoading so
    /// nothing but the spinner appears during a first load.
    /// </summary>
    private enum EmailListsContent
    {
        List,
        GlobalEmpty,
        MineEmpty,
        AutoEmpty,
        NoResults,
    }

    private readonly EmailListDataService _service;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<EmailListsViewModel> _logger;
    private readonly Dispatcher _dispatcher;
    private readonly SearchDebouncer _searchDebounce = new();
    /// <summary>
    /// Token source of the latest load, swapped at the start of each LoadAsync.
    /// </summary>
    private CancellationTokenSource _loadCts;
    /// <summary>
    /// Unfiltered items from the last committed load, ordered by most recent update; Lists holds
    /// only the filtered projection.
    /// </summary>
    private List<EmailListEntity> _allLists = [];

    [ObservableProperty]
    public partial ObservableCollection<EmailListEntity> Lists { get; set; } = [];

    [ObservableProperty]
    public partial EmailListEntity SelectedList { get; set; }

    [ObservableProperty]
    public partial string SearchText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    [ObservableProperty]
    public partial bool IsOffline { get; set; }

    [ObservableProperty]
    public partial EmailListTypeFilter TypeFilter { get; set; }

    [ObservableProperty]
    public partial string CreateName { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string CreateDescription { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string CreateNameError { get; set; }

    [ObservableProperty]
    public partial bool IsCreating { get; set; }

    /// <summary>
    ///     Set while the master list is being replaced so the host page does not treat
    ///     an empty/updated selection as a user-driven navigation.
    /// </summary>
    public bool SuppressSelectionSync { get; private set; }

    /// <summary>
    /// Set only by ApplyFilter; it starts as List, the enum's zero value, until the first load
    /// commits.
    /// </summary>
    private EmailListsContent _content;

    /// <summary>
    /// Unlike the Show* properties, this does not depend on IsLoading.
    /// </summary>
    public bool IsEmpty => _content == EmailListsContent.GlobalEmpty;
    public bool ShowList => !IsLoading && _content == EmailListsContent.List;
    public bool ShowGlobalEmpty => !IsLoading && _content == EmailListsContent.GlobalEmpty;
    public bool ShowMineEmptyState => !IsLoading && _content == EmailListsContent.MineEmpty;
    public bool ShowAutoEmptyState => !IsLoading && _content == EmailListsContent.AutoEmpty;
    public bool ShowNoResultsState => !IsLoading && _content == EmailListsContent.NoResults;
    public string NameLengthHint => "Name must be 5–100 characters.";

    /// <summary>Tab radio bindings for the host master list.</summary>
    public bool IsMyListsTab
    {
        get => TypeFilter == EmailListTypeFilter.MyLists;
        // A false value is ignored, so only the tab being checked changes TypeFilter; the other
        // tabs' getters refresh through NotifyState.
        set
        {
            if (value)
            {
                TypeFilter = EmailListTypeFilter.MyLists;
            }
        }
    }

    public bool IsAutoCreatedTab
    {
        get => TypeFilter == EmailListTypeFilter.AutoCreated;
        set
        {
            if (value)
            {
                TypeFilter = EmailListTypeFilter.AutoCreated;
            }
        }
    }

    public bool IsAllTab
    {
        get => TypeFilter == EmailListTypeFilter.All;
        set
        {
            if (value)
            {
                TypeFilter = EmailListTypeFilter.All;
            }
        }
    }

    /// <summary>
    /// Creating needs a connection and no create already running; NotifyState re-raises this when
    /// either changes.
    /// </summary>
    public bool CanCreateList => !IsOffline && !IsCreating;

    public EmailListsViewModel(
        EmailListDataService service,
        IConnectivityService connectivity,
        ILogger<EmailListsViewModel> logger,
        Dispatcher dispatcher)
    {
        _service = service;
        _connectivity = connectivity;
        _logger = logger;
        _dispatcher = dispatcher;
        Title = "Email Lists";

        _connectivity.ConnectivityChanged += OnConnectivityChanged;
    }

    private void OnConnectivityChanged(object sender, bool online)
    {
        // The handler posts to the dispatcher, so bound properties change on its thread whatever
        // thread raised the event.
        _dispatcher.InvokeAsync(() =>
        {
            IsOffline = !online;
            NotifyState();
        });
    }

    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // First load syncs from the service when online, then reads the local cache.
        await LoadAsync(sync: true, ct);
    }

    public async Task ReloadFromDatabaseAsync(CancellationToken ct = default)
    {
        // Rereads the local cache only, with no sync.
        await LoadAsync(sync: false, ct);
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        await LoadAsync(sync: true);
    }

    partial void OnSearchTextChanged(string value)
    {
        // Every edit reschedules the debouncer and starts a waiter; only a waiter whose WaitAsync
        // returns true runs ApplyFilter.
        _searchDebounce.Schedule(SearchDebounceMs);
        _ = DebouncedSearchAsync();
    }

    private async Task DebouncedSearchAsync()
    {
        if (!await _searchDebounce.WaitAsync())
        {
            return;
        }

        ApplyFilter();
    }

    private async Task LoadAsync(bool sync, CancellationToken ct = default)
    {
        CancellationToken token = SearchDebouncer.Replace(ref _loadCts, ct);

        // Offline state is read from the service here, then kept current by the connectivity
        // event.
        IsOffline = !_service.IsOnline;

        // The spinner shows only when nothing is cached yet, so a refresh over existing lists
        // keeps them visible.
        if (_allLists.Count == 0)
        {
            IsLoading = true;
        }

        ClearError();
        NotifyState();

        try
        {
            bool syncFailed = false;

            if (sync && _service.IsOnline)
            {
                try
                {
                    await _service.SyncAllListsAsync(token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so the outer handler ignores it instead of counting
                    // it as a failed sync.
                    throw;
                }
                catch (Exception ex)
                {
                    // A failed sync is not fatal: the cached lists are still read and shown, and
                    // the error is set after they commit.
                    syncFailed = true;
                    _logger.LogWarning(ex, "Email list sync failed; showing local cache");
                }
            }

            // Stops before the database read if a newer load has already taken over.
            token.ThrowIfCancellationRequested();
            List<EmailListEntity> items = await _service.GetListsAsync(
                null,
                EmailListOrdering.UpdatedAtDescending,
                token);

            await _dispatcher.InvokeAsync(() =>
            {
                // A load cancelled during the awaits must not overwrite the items or state set by
                // the newer one.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                _allLists = items;
                ApplyFilter();

                IsLoading = false;

                if (syncFailed)
                {
                    // For example, a failed sync with an empty cache shows GenericNetwork, while
                    // with three cached lists it shows CouldNotRefresh above them.
                    SetError(items.Count == 0
                        ? UserFacingNetworkMessage.GenericNetwork
                        : UserFacingNetworkMessage.CouldNotRefresh);
                }
            });
        }
        catch (OperationCanceledException)
        {
            // Cancelled by a newer load (e.g. refresh) — ignore.
        }
        catch (Exception ex)
        {
            await _dispatcher.InvokeAsync(() =>
            {
                // The load failed outside the sync step; the error, the spinner and the state are
                // all updated on the dispatcher together.
                TrySetNetworkError(ex, _logger, "Could not load email lists.", "Load email lists failed");
                IsLoading = false;
                NotifyState();
            });
        }
    }

    [RelayCommand]
    private async Task CreateListAsync()
    {
        // Clears the previous name error so a valid retry does not show a stale message.
        CreateNameError = null;

        EmailListNameValidator.Outcome validation = EmailListNameValidator.Validate(CreateName);
        if (!validation.IsValid)
        {
            CreateNameError = validation.ErrorMessage;
            return;
        }

        if (!_service.IsOnline)
        {
            SetError("You need an internet connection to create a list.");
            return;
        }

        IsCreating = true;
        ClearError();

        try
        {
            EmailListEntity created = await _service.CreateListAsync(
                CreateName,
                CreateDescription);

            CreateName = string.Empty;
            CreateDescription = string.Empty;

            // Reloads from the local store without syncing. If the current filter hides the
            // created list, the returned entity is selected instead.
            await LoadAsync(sync: false);

            SelectedList = FindById(Lists, created.Id) ?? created;
        }
        catch (Exception ex)
        {
            TrySetNetworkError(
                ex,
                _logger,
                string.IsNullOrWhiteSpace(ex.Message) ? "Could not create list." : ex.Message,
                "Create email list failed");
        }
        finally
        {
            // Runs on success and failure alike, so the create button becomes usable again.
            IsCreating = false;
            NotifyState();
        }
    }

    private void ApplyFilter()
    {
        // The selected id is captured before Lists is replaced, so the same list can be reselected
        // by id.
        int? selectedId = SelectedList?.Id;
        EmailListBrowseResult result = EmailListBrowserFilter.Apply(_allLists, SearchText, TypeFilter);
        _content = ContentFrom(result.Empty, TypeFilter);

        // The callback sets SuppressSelectionSync while the collection is swapped; the returned
        // item becomes the new selection.
        SelectedList = ObservableCollectionReplace.Replace(
            Lists,
            result.Lists,
            static l => l.Id,
            selectedId,
            v => SuppressSelectionSync = v);

        NotifyState();
    }

    /// <summary>
    /// Linear scan by Id; returns null when the list is absent, for example when it is filtered
    /// out.
    /// </summary>
    private static EmailListEntity FindById(IReadOnlyList<EmailListEntity> lists, int id)
    {
        for (int i = 0; i < lists.Count; i++)
        {
            if (lists[i].Id == id)
            {
                return lists[i];
            }
        }

        return null;
    }

    /// <summary>
    /// For example, TypeEmpty with the MyLists tab gives MineEmpty, but with the All tab it falls
    /// through to NoResults.
    /// </summary>
    private static EmailListsContent ContentFrom(EmailListBrowseEmpty empty, EmailListTypeFilter type)
    {
        return empty switch
        {
            EmailListBrowseEmpty.None => EmailListsContent.List,
            EmailListBrowseEmpty.CatalogEmpty => EmailListsContent.GlobalEmpty,
            EmailListBrowseEmpty.TypeEmpty when type == EmailListTypeFilter.MyLists
                => EmailListsContent.MineEmpty,
            EmailListBrowseEmpty.TypeEmpty when type == EmailListTypeFilter.AutoCreated
                => EmailListsContent.AutoEmpty,
            EmailListBrowseEmpty.TypeEmpty => EmailListsContent.NoResults,
            EmailListBrowseEmpty.FilterMiss => EmailListsContent.NoResults,
            _ => EmailListsContent.NoResults,
        };
    }

    /// <summary>
    /// These properties are computed, so each mutation of _content, IsLoading, IsOffline,
    /// IsCreating, TypeFilter or the error must end here.
    /// </summary>
    private void NotifyState()
    {
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(ShowList));
        OnPropertyChanged(nameof(ShowGlobalEmpty));
        OnPropertyChanged(nameof(ShowMineEmptyState));
        OnPropertyChanged(nameof(ShowAutoEmptyState));
        OnPropertyChanged(nameof(ShowNoResultsState));
        OnPropertyChanged(nameof(HasError));
        OnPropertyChanged(nameof(CanCreateList));
        OnPropertyChanged(nameof(IsMyListsTab));
        OnPropertyChanged(nameof(IsAutoCreatedTab));
        OnPropertyChanged(nameof(IsAllTab));
    }

    partial void OnIsLoadingChanged(bool value)
    {
        NotifyState();
    }

    partial void OnIsOfflineChanged(bool value)
    {
        NotifyState();
    }

    /// <summary>
    /// A tab change filters at once, without the search debounce.
    /// </summary>
    partial void OnTypeFilterChanged(EmailListTypeFilter value)
    {
        ApplyFilter();
    }

    partial void OnIsCreatingChanged(bool value)
    {
        NotifyState();
    }
}
