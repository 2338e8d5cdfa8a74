/*
 * Backs a customer picker sheet that reads CRM connection state, downloads customers into a local
 * store and searches that store. LoadInitialDataAsync refreshes tokens and reads a snapshot of
 * token presence, customer count and CRM name. If there is no token, it deletes the cached CRM
 * objects, and in every successful case it then runs a search. Mode is computed from
 * IsLoadingTokens, IsSyncing, CustomerCount and HasCrmToken, so a change to any of these re-raises
 * notifications for Mode and every Show flag. Search results are applied on the dispatcher thread
 * and keep the earlier selection when the same Id comes back.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.ViewModels;

/// <summary>
/// ViewModel for the CRM customer picker sheet.
/// Shows CRM picker + downloaded customer directory.
/// </summary>
public sealed partial class CrmCustomersViewModel : BaseViewModel
{
    private readonly CrmDataService _crmService;
    private readonly ILogger<CrmCustomersViewModel> _logger;
    /// <summary>
    /// Sent with the chosen customer's Id in ConfirmSelectionAsync; it stays null when the
    /// constructor is called without one.
    /// </summary>
    private readonly string? _sessionId;
    /// <summary>
    /// Used by ApplySearchResultsAsync so that Customers and SelectedCustomer are changed only on
    /// the dispatcher's thread.
    /// </summary>
    private readonly Dispatcher _dispatcher;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string _selectedScope = "all";

    [ObservableProperty]
    private bool _isLoadingTokens;

    [ObservableProperty]
    private bool _isSyncing;

    /// <summary>
    /// Reset to 0 when a sync starts, then set from each progress report.
    /// </summary>
    [ObservableProperty]
    private int _recordsDownloaded;

    [ObservableProperty]
    private bool _isEmpty;

    [ObservableProperty]
    private bool _hasCrmToken;

    [ObservableProperty]
    private int _customerCount;

    [ObservableProperty]
    private string _crmName = "CRM";

    [ObservableProperty]
    private ObservableCollection<CustomerEntity> _customers = new();

    [ObservableProperty]
    private CustomerEntity? _selectedCustomer;

    public event EventHandler? ContinueWithoutCrmRequested;
    public event EventHandler? ConnectCrmRequested;

    /// <summary>
    /// Parallel to ScopeLabels by index, so "people" is shown as "HCPs".
    /// </summary>
    public string[] Scopes { get; } = ["all", "accounts", "people", "contacts", "recent", "selected"];
    public string[] ScopeLabels { get; } = ["All", "Accounts", "HCPs", "Contacts", "Recent", "Selected"];

    /// <summary>Current UI mode — drives which panel is visible.</summary>
    public CustomerSearchSheetMode Mode =>
        CustomerSearchSheetModeResolver.Resolve(IsLoadingTokens, IsSyncing, CustomerCount > 0, HasCrmToken);

    public bool ShowLoading => Mode == CustomerSearchSheetMode.Loading;
    public bool ShowConnecting => Mode == CustomerSearchSheetMode.Connecting;
    public bool ShowDownloadPrompt => Mode == CustomerSearchSheetMode.DownloadPrompt;
    public bool ShowDownloadProgress => Mode == CustomerSearchSheetMode.DownloadProgress;
    public bool ShowSearching => Mode == CustomerSearchSheetMode.Searching;
    /// <summary>
    /// Within Searching mode these two flags are mutually exclusive, and both are false while a
    /// sync is running.
    /// </summary>
    public bool ShowSearchEmpty => ShowSearching && IsEmpty && !IsSyncing;
    public bool ShowSearchList => ShowSearching && !IsEmpty && !IsSyncing;
    public bool CanConfirmSelection => SelectedCustomer is not null;

    public string DownloadingTitle => $"Downloading from {CrmName}";
    /// <summary>
    /// For example, 1 gives "1 record retrieved." and 0 gives "0 records retrieved."
    /// </summary>
    public string RecordsDownloadedLabel => RecordsDownloaded == 1 ? "1 record retrieved." : $"{RecordsDownloaded} records retrieved.";
    /// <summary>
    /// The arms are checked in order, so "recent" wins even when there is search text; scope "all"
    /// with text "ab" yields "No results for “ab”".
    /// </summary>
    public string SearchEmptyTitle => SelectedScope switch
    {
        "recent" => "No Recent Customers",
        _ when !string.IsNullOrWhiteSpace(SearchText) => $"No results for “{SearchText}”",
        _ => "No Customers Found",
    };

    public string SearchEmptyMessage => SelectedScope switch
    {
        "recent" => "Recent customer activity will appear here.",
        _ when !string.IsNullOrWhiteSpace(SearchText) => "Try a different search, or download customers from your CRM.",
        _ => "Download customers from your CRM to get started.",
    };

    public CrmCustomersViewModel(
        CrmDataService crmService,
        ILogger<CrmCustomersViewModel> logger,
        Dispatcher dispatcher,
        string? sessionId = null)
    {
        _crmService = crmService;
        _logger = logger;
        _dispatcher = dispatcher;
        _sessionId = sessionId;
        Title = "CRM";
    }

    /// <summary>
    /// Each change starts a search without awaiting it; SearchAsync catches and logs its own
    /// exceptions.
    /// </summary>
    partial void OnSearchTextChanged(string value) => _ = SearchAsync();

    partial void OnSelectedScopeChanged(string value) => _ = SearchAsync();

    partial void OnIsLoadingTokensChanged(bool value) => NotifyMode();

    partial void OnIsSyncingChanged(bool value) => NotifyMode();

    partial void OnRecordsDownloadedChanged(int value) => OnPropertyChanged(nameof(RecordsDownloadedLabel));

    /// <summary>
    /// IsEmpty feeds only the search-list and empty-state flags and texts, not Mode.
    /// </summary>
    partial void OnIsEmptyChanged(bool value) => NotifySearchChrome();

    partial void OnHasCrmTokenChanged(bool value) => NotifyMode();

    partial void OnCustomerCountChanged(int value) => NotifyMode();

    partial void OnCrmNameChanged(string value) => OnPropertyChanged(nameof(DownloadingTitle));

    partial void OnSelectedCustomerChanged(CustomerEntity? value) => OnPropertyChanged(nameof(CanConfirmSelection));

    [RelayCommand]
    public Task LoadAsync() => LoadInitialDataAsync();

    /// <summary>
    /// Reload CRM state after the hosted picker window completes the cloud flow.
    /// </summary>
    public Task RefreshAfterCrmConnectionAsync() => LoadInitialDataAsync();

    private async Task LoadInitialDataAsync()
    {
        IsLoadingTokens = true;
        ClearError();
        try
        {
            // Tokens are refreshed before the snapshot is taken, so hasToken reflects the
            // refreshed state.
            await _crmService.RefreshOAuthTokensAsync();
            (bool hasToken, int count, string crmName) = await _crmService.GetPickerSnapshotAsync();

            HasCrmToken = hasToken;
            CrmName = crmName;
            if (!HasCrmToken)
            {
                // Without a token, the stored CRM objects are deleted and the count is forced to
                // 0, so Mode cannot offer search over old data.
                await _crmService.DeleteAllCrmObjectsAsync();
                CustomerCount = 0;
            }
            else
            {
                CustomerCount = count;
            }

            // The search also runs in the no-token case, so Customers matches the cleared store.
            await SearchAsync();
        }
        catch (Exception ex)
        {
            TrySetNetworkError(ex, _logger, "Couldn't load CRM data.", "CRM picker load error");
        }
        finally
        {
            // This runs even after an error, so the sheet leaves the Loading mode either way.
            IsLoadingTokens = false;
        }
    }

    [RelayCommand]
    public async Task SearchAsync()
    {
        try
        {
            (IReadOnlyList<CustomerEntity> items, _) = await _crmService.SearchCustomersAsync(SearchText, SelectedScope, offset: 0, limit: 50);
            await ApplySearchResultsAsync(items);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CRM search error");
        }
    }

    [RelayCommand]
    public Task DownloadAllAsync() => RunSyncAsync(resetCache: true);

    [RelayCommand]
    public Task DownloadRecentAsync() => RunSyncAsync(resetCache: true);

    [RelayCommand]
    public async Task DeleteAllCustomersAsync()
    {
        try
        {
            await _crmService.ResetCrmCacheAsync();
            CustomerCount = 0;
            // After the reset, token state is read again from the service instead of keeping the
            // earlier value.
            HasCrmToken = await _crmService.HasCrmTokenAsync();
            await SearchAsync();
        }
        catch (Exception ex)
        {
            TrySetNetworkError(ex, _logger, "Couldn't delete CRM data.", "CRM delete error");
        }
    }

    [RelayCommand]
    public void ContinueWithoutCrm() => ContinueWithoutCrmRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    public void ConnectCrm() => ConnectCrmRequested?.Invoke(this, EventArgs.Empty);

    private async Task RunSyncAsync(bool resetCache)
    {
        // A second call while a sync is running returns at once, so only one sync runs at a time.
        if (IsSyncing) return;

        IsSyncing = true;
        RecordsDownloaded = 0;
        ClearError();
        try
        {
            // Progress<int> posts its callback to the synchronization context captured when it is
            // constructed, so RecordsDownloaded is set on the thread that started the sync if that
            // thread has a context.
            var progress = new Progress<int>(p => RecordsDownloaded = p);
            int total = await _crmService.SyncCustomersAsync(progress, resetCache: resetCache);
            // The count is read again from the store instead of using the returned total, which is
            // only logged.
            CustomerCount = await _crmService.CountActiveCustomersAsync();
            await SearchAsync();
            _logger.LogInformation("CRM sync complete — {Total} records", total);
        }
        catch (Exception ex)
        {
            TrySetNetworkError(ex, _logger, "Failed to download CRM data.", "CRM sync error");
        }
        finally
        {
            IsSyncing = false;
        }
    }

    public async Task ConfirmSelectionAsync()
    {
        // With no selection, nothing is sent to the service.
        if (SelectedCustomer is null) return;

        await _crmService.SelectCustomerAsync(SelectedCustomer.Id, _sessionId);
    }

    private void NotifyMode()
    {
        OnPropertyChanged(nameof(Mode));
        OnPropertyChanged(nameof(ShowLoading));
        OnPropertyChanged(nameof(ShowConnecting));
        OnPropertyChanged(nameof(ShowDownloadPrompt));
        OnPropertyChanged(nameof(ShowDownloadProgress));
        OnPropertyChanged(nameof(ShowSearching));
        NotifySearchChrome();
    }

    private void NotifySearchChrome()
    {
        OnPropertyChanged(nameof(ShowSearchEmpty));
        OnPropertyChanged(nameof(ShowSearchList));
        OnPropertyChanged(nameof(SearchEmptyTitle));
        OnPropertyChanged(nameof(SearchEmptyMessage));
    }

    private async Task ApplySearchResultsAsync(IReadOnlyList<CustomerEntity> items)
    {
        // If the caller is already on the dispatcher thread, results are applied directly;
        // otherwise the work is queued with InvokeAsync and awaited.
        if (_dispatcher.CheckAccess())
            ApplySearchResultsCore(items);
        else
            await _dispatcher.InvokeAsync(() => ApplySearchResultsCore(items));
    }

    private void ApplySearchResultsCore(IReadOnlyList<CustomerEntity> items)
    {
        // Preserve the current selection across refreshes; otherwise fall back
        // to the first item marked IsCurrent.
        string? prevSelectedId = SelectedCustomer?.Id;
        CustomerEntity? preferred = null;
        CustomerEntity? isCurrent = null;

        Customers.Clear();
        foreach (CustomerEntity item in items)
        {
            Customers.Add(item);
            // A match on the earlier Id takes precedence; only the first item with IsCurrent is
            // kept as the fallback.
            if (prevSelectedId != null && item.Id == prevSelectedId)
                preferred = item;
            else if (isCurrent == null && item.IsCurrent)
                isCurrent = item;
        }

        IsEmpty = Customers.Count == 0;
        // If neither is found, the selection becomes null, and CanConfirmSelection turns false
        // through OnSelectedCustomerChanged.
        SelectedCustomer = preferred ?? isCurrent;
    }
}
