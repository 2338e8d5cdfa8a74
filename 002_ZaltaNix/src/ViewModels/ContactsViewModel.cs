/*
 * Runs a contacts list screen that pages contacts out of a local store by search text, filter
 * criteria and sort, and exposes computed flags for the view to bind to. SearchContactsAsync
 * replaces LoadedContacts with the first page of results. LoadNextPageAsync appends later pages
 * and shares the search's CancellationTokenSource, so a newer search makes older results get
 * dropped. Download, update and CRM sync state arrives through the downloader's PropertyChanged
 * event and the update session's Changed event, and the change handlers re-raise the derived
 * properties that depend on it. InitializeAsync is meant to run first, loading team capabilities,
 * counts, saved filters, an optional incremental update and the first search.
 */
using System.Collections.ObjectModel;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Models;
using ZaltaNix.Services;
using System.ComponentModel;
using Wpf.Ui.Controls;

namespace ZaltaNix.ViewModels;

public sealed partial class ContactsViewModel : BaseViewModel
{
    private readonly UserContactDataService _contactDataService;
    private readonly UserContactDownloader _contactDownloader;
    private readonly ISettingsService _settings;
    private readonly ITeamCapabilitiesService _teamCapabilities;
    private readonly ITransientSuccessFeedback _successFeedback;
    private readonly IAppDialogs _dialogs;
    private readonly ILogger<ContactsViewModel> _logger;
    private readonly UserContactCrmSyncService _crmSync;
    /// <summary>
    /// Update session created and owned here. Its Changed event is mirrored into _isSyncingFromCrm,
    /// _isUpdateContactsRunning and _crmSyncDisplayName by OnCrmUpdateChanged, and its IsRunning
    /// flag blocks a second UpdateContactsAsync.
    /// </summary>
    private readonly UserContactCrmUpdateSession _crmUpdate = new();
    /// <summary>
    /// Source of the most recent search. LoadNextPageAsync borrows its token, so starting a new
    /// search also cancels a page load in flight. Finally blocks compare against this reference to
    /// decide whether they may clear IsSearching.
    /// </summary>
    private CancellationTokenSource? _searchCts;
    /// <summary>
    /// Set only while UpdateContactsAsync is running and reset to null in its finally, so
    /// CancelContactUpdate does nothing when no update is active.
    /// </summary>
    private CancellationTokenSource? _updateCts;
    /// <summary>
    /// Rows per query. A search loads offset 0 with 50 rows, and each next page starts at
    /// LoadedContacts.Count, so the second page starts at offset 50.
    /// </summary>
    private const int PageSize = 50;
    /// <summary>
    /// Text of the last search that was run, kept apart from SearchText, which changes on every
    /// keystroke. Page loads reuse it, and OnSearchTextChanged checks it to tell whether clearing
    /// the box should re-run a search.
    /// </summary>
    private string _currentQuery = string.Empty;

    /// <summary>
    /// A new search replaces this collection as a whole, and paging adds to the existing instance
    /// one item at a time.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<UserContactDisplayData> _loadedContacts = [];

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private bool _isSearching;

    [ObservableProperty]
    private bool _isUpdating;

    [ObservableProperty]
    private bool _isDownloading;

    [ObservableProperty]
    private int _updateProgress;

    [ObservableProperty]
    private int _updateTotal;

    [ObservableProperty]
    private int _searchResultsCount;

    /// <summary>
    /// Count of every stored contact, with no search or filter applied. It tells an empty store
    /// (empty state) apart from a query that matched nothing (no results).
    /// </summary>
    [ObservableProperty]
    private int _totalContactsCount;

    [ObservableProperty]
    private int _downloadProgress;

    [ObservableProperty]
    private int _downloadTotal;

    /// <summary>
    /// True once the loaded count reaches the match count. It stops LoadNextPageAsync from querying
    /// past the end.
    /// </summary>
    [ObservableProperty]
    private bool _isEndOfList;

    /// <summary>
    /// Set only when the store holds contacts but the current query returned none, so an empty
    /// store never shows the no-results panel.
    /// </summary>
    [ObservableProperty]
    private bool _noResults;

    [ObservableProperty]
    private UserContactDisplayData? _selectedContact;

    [ObservableProperty]
    private bool _canCreateContacts = true;
    [ObservableProperty]
    private string? _crmDisplayName;
    [ObservableProperty]
    private bool _showMedicalFieldPrefs = true;
    [ObservableProperty]
    private bool _showLevelFieldPref;
    [ObservableProperty]
    private bool _showTierFieldPref;
    [ObservableProperty]
    private bool _showSegmentFieldPref;
    [ObservableProperty]
    private bool _showLeadSourceFieldPref;
    [ObservableProperty]
    private bool _isSelectMode;
    [ObservableProperty]
    private int _selectedForListCount;
    [ObservableProperty]
    private bool _canUseEmailListSelect;
    /// <summary>
    /// Replaced with a new instance on every change rather than edited in place. LoadNextPageAsync
    /// relies on this because it detects a filter change by comparing references.
    /// </summary>
    [ObservableProperty]
    private UserContactSearchCriteria _appliedCriteria = new();
    /// <summary>
    /// Id of the saved filter picked in the sheet. It can stay set while the criteria differ from
    /// it, and the saved-filter chip then shows no name.
    /// </summary>
    [ObservableProperty]
    private int? _appliedSavedFilterId;
    /// <summary>
    /// Visibility used until InitializeAsync replaces it with values from the team's capabilities
    /// and the email-verification setting.
    /// </summary>
    [ObservableProperty]
    private UserContactFilterFieldVisibility _filterVisibility = UserContactFilterFieldVisibility.From(TeamCapabilities.Defaults, false);
    /// <summary>
    /// Filled only when search text or a filter is active. Otherwise it stays 0, which also hides
    /// the Add All action.
    /// </summary>
    [ObservableProperty]
    private int _emailableMatchCount;
    /// <summary>
    /// At 50 or more emailable matches, Add All asks for confirmation first. For example, 50 asks
    /// and 49 does not.
    /// </summary>
    public const int AddAllConfirmationThreshold = 50;

    public ContactsListFieldPreferences FieldPreferences { get; }
    public ContactsListSortState Sort { get; }
    private readonly IConnectivityService _connectivity;
    private readonly EmailListDataService _emailListDataService;
    private readonly UserContactSearchFilterService _savedFilters;
    /// <summary>
    /// The same list instance is exposed through SavedFilters. It is cleared and refilled in place,
    /// so holders of that reference see each reload.
    /// </summary>
    private readonly List<UserContactSearchFilterEntity> _savedFilterRows = [];

    [ObservableProperty]
    private string _statusInfoBarTitle = string.Empty;

    [ObservableProperty]
    private InfoBarSeverity _statusInfoBarSeverity;

    /// <summary>
    /// Blocks the list while a CRM sync runs, or while an update runs against an empty screen. For
    /// example, an update with TotalContactsCount 0 and nothing loaded blocks, but one running over
    /// 200 stored contacts does not.
    /// </summary>
    public bool ShowsBlockingUpdateChrome =>
        IsSyncingFromCrm || (IsUpdating && TotalContactsCount == 0 && LoadedContacts.Count == 0);

    /// <summary>
    /// The empty state needs an empty store and no download or blocking update in progress, so a
    /// first download shows progress rather than the empty state.
    /// </summary>
    public bool ShowEmptyState =>
        TotalContactsCount == 0 && !IsDownloading && !ShowsBlockingUpdateChrome;

    /// <summary>
    /// The list shows only when none of the empty, no-results, downloading or blocking-update
    /// states apply. These are the same inputs NotifyLeftPaneState re-raises.
    /// </summary>
    public bool ShowContactList =>
        !ShowEmptyState && !NoResults && !IsDownloading && !ShowsBlockingUpdateChrome;

    public bool ActionsEnabled =>
        !IsDownloading && !IsSearching && !IsUpdating && !IsSelectMode;

    /// <summary>
    /// Disables network actions when offline or when any search, download, update, CRM sync or
    /// session run is active. A single busy source is enough to disable them all.
    /// </summary>
    public bool IsNetworkActionDisabled =>
        !_connectivity.IsConnected || IsDownloading || IsSearching || IsUpdating
        || IsSyncingFromCrm || IsUpdateContactsRunning;

    public bool IsSyncingFromCrm => _isSyncingFromCrm;
    public bool IsUpdateContactsRunning => _isUpdateContactsRunning;
    public string CrmSyncDisplayName => _crmSyncDisplayName;

    public bool ShowNoResultsPanel =>
        NoResults && !IsDownloading && !ShowsBlockingUpdateChrome;

    public string UpdatingDetailText => _updatingDetailText;

    public bool ShowNewContactButton =>
        CanCreateContacts && !IsSelectMode && ActionsEnabled;

    public bool ShowSelectForEmailListButton =>
        CanUseEmailListSelect && !IsSelectMode && ShowContactList && ActionsEnabled;

    public bool ShowSelectModeChrome => IsSelectMode;

    public bool HasActiveSearchOrFilters =>
        !string.IsNullOrWhiteSpace(SearchText) || AppliedCriteria.IsActive;

    public bool IsFiltersActive => AppliedCriteria.IsActive;

    /// <summary>
    /// Builds the chip labels from the criteria and search text. A matching saved filter's name
    /// goes in front, so it is always the first chip.
    /// </summary>
    public IReadOnlyList<string> CriteriaLabels
    {
        get
        {
            var labels = UserContactSearchCriteria.SummaryLabels(AppliedCriteria, SearchText).ToList();
            if (_matchingSavedFilterName is { } savedName)
                labels.Insert(0, $"Saved filter: {savedName}");
            return labels;
        }
    }

    public IReadOnlyList<UserContactSearchFilterEntity> SavedFilters => _savedFilterRows;
    public bool CanMutateSavedFilters => _connectivity.IsConnected;

    /// <summary>
    /// Gives the sheet the applied id only while the applied criteria still equal that saved
    /// filter. Once they differ, the sheet shows no selection.
    /// </summary>
    public int? SheetSelectedSavedFilterId =>
        _matchingSavedFilterName != null ? AppliedSavedFilterId : null;

    public bool ShowCriteriaBar => CriteriaLabels.Count > 0;

    /// <summary>
    /// Add All needs email-list access, an active search or filter, at least one emailable match, a
    /// visible list, and select mode to be off.
    /// </summary>
    public bool ShowAddAllMatching =>
        CanUseEmailListSelect && HasActiveSearchOrFilters && !IsSelectMode
        && EmailableMatchCount > 0 && ShowContactList;

    public string AddAllMatchingLabel =>
        EmailableMatchCount > 0 ? $"Add All ({EmailableMatchCount:N0})" : "Add All";

    public bool ShouldConfirmAddAllMatching =>
        EmailableMatchCount >= AddAllConfirmationThreshold;

    public string NoResultsTitle =>
        HasActiveSearchOrFilters ? "No Matching Contacts" : Strings.Contacts_NoMatches;

    public string NoResultsHint =>
        HasActiveSearchOrFilters
            ? "Try adjusting search or filters."
            : Strings.Contacts_NoMatchesHint;

    public bool ShowResetFiltersOnNoResults =>
        NoResults && HasActiveSearchOrFilters;

    public string AddToListButtonLabel =>
        SelectedForListCount > 0
            ? $"Add to List ({SelectedForListCount:N0})"
            : "Add to List";

    public bool CanConfirmAddToList =>
        IsSelectMode && SelectedForListCount > 0 && _connectivity.IsConnected;

    /// <summary>
    /// While the total is still unknown (0 or less), the text reads "Preparing download…" and the
    /// bar is indeterminate. For example, 1200 of 5000 reads "1,200 / 5,000 contacts downloaded".
    /// </summary>
    public string DownloadProgressText =>
        DownloadTotal > 0
            ? $"{DownloadProgress:N0} / {DownloadTotal:N0} contacts downloaded"
            : "Preparing download…";

    public bool IsDownloadProgressIndeterminate => DownloadTotal <= 0;

    /// <summary>
    /// Keeps the progress bar maximum at 1 or more while the total is unknown, so it is never set
    /// to zero.
    /// </summary>
    public int DownloadProgressMaximum => DownloadTotal > 0 ? DownloadTotal : 1;

    /// <summary>
    /// For example, 50 loaded of 120 matches reads "50 of 120 contacts", and all 120 loaded reads
    /// "120 contacts". With nothing loaded, it reads "0 contacts" only when a search or filter is
    /// active, and is otherwise blank.
    /// </summary>
    public string PaginationText =>
        LoadedContacts.Count == 0
            ? (HasActiveSearchOrFilters ? "0 contacts" : string.Empty)
            : LoadedContacts.Count < SearchResultsCount
                ? $"{LoadedContacts.Count:N0} of {SearchResultsCount:N0} contacts"
                : $"{SearchResultsCount:N0} contacts";

    public ContactsViewModel(
        UserContactDataService contactDataService,
        UserContactDownloader contactDownloader,
        ISettingsService settings,
        ITeamCapabilitiesService teamCapabilities,
        IConnectivityService connectivity,
        EmailListDataService emailListDataService,
        UserContactSearchFilterService savedFilters,
        ITransientSuccessFeedback successFeedback,
        IAppDialogs dialogs,
        UserContactCrmSyncService crmSync,
        ILogger<ContactsViewModel> logger)
    {
        _contactDataService = contactDataService;
        _contactDownloader = contactDownloader;
        _settings = settings;
        _teamCapabilities = teamCapabilities;
        _connectivity = connectivity;
        _emailListDataService = emailListDataService;
        _savedFilters = savedFilters;
        _successFeedback = successFeedback;
        _dialogs = dialogs;
        _crmSync = crmSync;
        // Subscribes to the session that this instance owns, so CRM phase changes update the bound
        // flags from construction onward.
        _crmUpdate.Changed += OnCrmUpdateChanged;
        _logger = logger;
        Title = "Contacts";
        FieldPreferences = new ContactsListFieldPreferences(settings);
        Sort = new ContactsListSortState(settings);

        // Copies each downloader property into the matching observable property. Those setters
        // fire the On…Changed partials below, which re-raise the derived flags and command states.
        _contactDownloader.PropertyChanged += (_, e) =>
        {
            switch (e.PropertyName)
            {
                case nameof(UserContactDownloader.IsDownloadingUserContacts):
                    IsDownloading = _contactDownloader.IsDownloadingUserContacts;
                    break;
                case nameof(UserContactDownloader.IsUpdatingUserContacts):
                    IsUpdating = _contactDownloader.IsUpdatingUserContacts;
                    break;
                case nameof(UserContactDownloader.UserContactsDownloadProgress):
                    DownloadProgress = _contactDownloader.UserContactsDownloadProgress;
                    break;
                case nameof(UserContactDownloader.UserContactsDownloadTotal):
                    DownloadTotal = _contactDownloader.UserContactsDownloadTotal;
                    break;
                case nameof(UserContactDownloader.UserContactsUpdateProgress):
                    UpdateProgress = _contactDownloader.UserContactsUpdateProgress;
                    break;
                case nameof(UserContactDownloader.UserContactsTotalRecords):
                    UpdateTotal = _contactDownloader.UserContactsTotalRecords;
                    break;
            }
        };

        // A connectivity change can grant or revoke email-list access and can enable or disable
        // network and destructive menu actions, so all three are refreshed.
        _connectivity.ConnectivityChanged += (_, _) =>
        {
            RefreshEmailListAccess();
            OnPropertyChanged(nameof(IsNetworkActionDisabled));
            NotifyDestructiveMenuCommands();
        };
    }

    public async Task InitializeAsync()
    {
        // Team capabilities are loaded before anything else, because the field preferences, filter
        // visibility and New Contact button depend on them.
        var team = await _teamCapabilities.GetAsync();
        CanCreateContacts = team.CanCreateContacts;
        CrmDisplayName = team.CrmDisplayName;
        ShowMedicalFieldPrefs = team.UserContactMedicalFieldsEnabled;
        ShowLevelFieldPref = team.UserContactLevelEnabled;
        ShowTierFieldPref = team.UserContactTierEnabled;
        ShowSegmentFieldPref = team.UserContactSegmentEnabled;
        ShowLeadSourceFieldPref = team.UserContactLeadSourceEnabled;
        FilterVisibility = UserContactFilterFieldVisibility.From(team, _settings.CanVerifyEmails);
        OnPropertyChanged(nameof(ShowNewContactButton));
        RefreshEmailListAccess();
        await UpdateTotalContactsCountAsync();
        await ReloadSavedFiltersAsync();

        // The incremental update runs only when online and either the store already has contacts
        // or a sync time above 0 was recorded. A user who has never downloaded is not synced
        // automatically.
        var contactsSyncedAt = _settings.GetUserContactsSyncedAt();
        if (_connectivity.IsConnected
            && (TotalContactsCount > 0 || contactsSyncedAt > 0L))
        {
            try
            {
                // The Progress object has no handler. Progress reaches the view through the
                // downloader's PropertyChanged events instead.
                await _contactDownloader.UpdateUserContactsAsync(new Progress<int>());
                await UpdateTotalContactsCountAsync();
            }
            catch (Exception ex)
            {
                // A failed update is only logged. Initialization goes on with the saved-filter
                // refresh and the first search over whatever is stored.
                _logger.LogError(ex, "Auto-incremental contact update on open failed");
            }

            await RefreshSavedFiltersFromServerAsync();
        }

        // The first search runs last, so it sees the refreshed count, the saved filters and any
        // newly updated contacts.
        await SearchContactsAsync();
        OnPropertyChanged(nameof(IsNetworkActionDisabled));
    }

    /// <summary>
    /// Re-raises every flag that decides which left-pane panel is visible, plus the filter UI,
    /// because all of them read the same counts and busy flags.
    /// </summary>
    private void NotifyLeftPaneState()
    {
        OnPropertyChanged(nameof(ShowsBlockingUpdateChrome));
        OnPropertyChanged(nameof(ShowEmptyState));
        OnPropertyChanged(nameof(ShowContactList));
        OnPropertyChanged(nameof(ShowNoResultsPanel));
        OnPropertyChanged(nameof(PaginationText));
        OnPropertyChanged(nameof(ShowSelectForEmailListButton));
        NotifyFilterUi();
    }

    private void NotifyFilterUi()
    {
        OnPropertyChanged(nameof(HasActiveSearchOrFilters));
        OnPropertyChanged(nameof(IsFiltersActive));
        OnPropertyChanged(nameof(CriteriaLabels));
        OnPropertyChanged(nameof(ShowCriteriaBar));
        OnPropertyChanged(nameof(ShowAddAllMatching));
        OnPropertyChanged(nameof(AddAllMatchingLabel));
        OnPropertyChanged(nameof(ShouldConfirmAddAllMatching));
        OnPropertyChanged(nameof(NoResultsTitle));
        OnPropertyChanged(nameof(NoResultsHint));
        OnPropertyChanged(nameof(ShowResetFiltersOnNoResults));
    }

    /// <summary>
    /// Re-evaluates access from settings and connectivity. If access is lost during select mode, it
    /// leaves select mode and resets the selection count.
    /// </summary>
    public void RefreshEmailListAccess()
    {
        var access = EmailListsAccess.Resolve(_settings, _connectivity.IsConnected);
        CanUseEmailListSelect = access.CanMutate;
        if (!CanUseEmailListSelect && IsSelectMode)
            ExitSelectMode();
    }

    [RelayCommand]
    public void EnterSelectMode()
    {
        RefreshEmailListAccess();
        if (!CanUseEmailListSelect || LoadedContacts.Count == 0)
            return;

        SelectedContact = null;
        SelectedForListCount = 0;
        IsSelectMode = true;
    }

    [RelayCommand]
    public void ExitSelectMode()
    {
        IsSelectMode = false;
        SelectedForListCount = 0;
    }

    /// <summary>
    /// Clamps negative counts to 0, so the Add to List label and confirm state never see a negative
    /// number.
    /// </summary>
    public void SetSelectedForListCount(int count) =>
        SelectedForListCount = Math.Max(0, count);

    /// <summary>
    /// Keeps only eligible contacts and removes repeated ids. For example, ids 4, 4 and 7, where 7
    /// is not eligible, give [4].
    /// </summary>
    public IReadOnlyList<int> FilterEligibleContactIds(IEnumerable<UserContactDisplayData> selected) =>
        selected.Where(c => c.IsEligibleForEmailList).Select(c => c.Id).Distinct().ToList();

    private void NotifyDownloadProgressUi()
    {
        OnPropertyChanged(nameof(DownloadProgressText));
        OnPropertyChanged(nameof(IsDownloadProgressIndeterminate));
        OnPropertyChanged(nameof(DownloadProgressMaximum));
    }

    private async Task UpdateTotalContactsCountAsync()
    {
        var count = await _contactDataService.GetTotalContactsCountAsync();
        TotalContactsCount = count;
    }

    private static UserContactDisplayData ToDisplay(UserContactEntity c)
        => UserContactDisplayData.FromEntity(c);

    /// <summary>
    /// An empty result keeps the current collection when it is already empty. A non-empty result is
    /// converted to display data up front and installed as a fresh collection in one assignment.
    /// </summary>
    private void ReplaceLoadedContacts(IReadOnlyList<UserContactEntity> entities)
    {
        if (entities.Count == 0)
        {
            if (LoadedContacts.Count > 0)
                LoadedContacts = [];
            OnPropertyChanged(nameof(PaginationText));
            return;
        }

        var items = new List<UserContactDisplayData>(entities.Count);
        for (var i = 0; i < entities.Count; i++)
            items.Add(ToDisplay(entities[i]));

        LoadedContacts = new ObservableCollection<UserContactDisplayData>(items);
        OnPropertyChanged(nameof(PaginationText));
    }

    /// <summary>
    /// Adds to the existing collection so the view receives incremental adds rather than a full
    /// reset.
    /// </summary>
    private void AppendLoadedContacts(IReadOnlyList<UserContactEntity> entities)
    {
        if (entities.Count == 0)
            return;

        for (var i = 0; i < entities.Count; i++)
            LoadedContacts.Add(ToDisplay(entities[i]));

        OnPropertyChanged(nameof(PaginationText));
    }

    [RelayCommand]
    private async Task SearchContactsAsync()
    {
        var previous = _searchCts;
        previous?.Cancel();

        var cts = new CancellationTokenSource();
        _searchCts = cts;
        var ct = cts.Token;

        try
        {
            IsSearching = true;
            IsBusy = true;
            // Snapshots the text so that later page loads use the same query even if the user
            // keeps typing.
            _currentQuery = SearchText ?? string.Empty;

            // The emailable count is requested only when search or filters are active, because Add
            // All is hidden otherwise.
            var includeEmailable = HasActiveSearchOrFilters;
            var page = await _contactDataService.QueryAsync(
                _currentQuery,
                AppliedCriteria,
                Sort.Field,
                Sort.Ascending,
                offset: 0,
                pageSize: PageSize,
                includeEmailableCount: includeEmailable,
                ct);
            // A create, edit or delete refreshes through this search, so the store's count is read
            // again for the empty state.
            await UpdateTotalContactsCountAsync();

            // If a newer search started during the awaits, this one stops before it touches the
            // list, so stale results never replace newer ones.
            ct.ThrowIfCancellationRequested();

            ReplaceLoadedContacts(page.Contacts);
            SearchResultsCount = page.MatchCount;
            EmailableMatchCount = includeEmailable ? page.EmailableMatchCount : 0;
            NoResults = LoadedContacts.Count == 0 && TotalContactsCount > 0;
            // For example, 30 matches with 30 loaded gives true, and 120 matches with 50 loaded
            // gives false, which leaves paging enabled.
            IsEndOfList = LoadedContacts.Count >= page.MatchCount;
            NotifyLeftPaneState();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching contacts");
            ErrorMessage = "Failed to search contacts";
        }
        finally
        {
            // Only the newest search clears the busy flags. A superseded search must not turn off
            // IsSearching while its replacement is still running.
            if (ReferenceEquals(_searchCts, cts))
            {
                IsSearching = false;
                IsBusy = false;
            }

            previous?.Dispose();
        }
    }

    [RelayCommand]
    private async Task LoadNextPageAsync()
    {
        if (IsEndOfList || IsSearching)
            return;

        // Borrows the current search's token, so a new search cancels this load. If no search has
        // run yet, the token never cancels.
        var cts = _searchCts;
        var ct = cts?.Token ?? CancellationToken.None;
        var query = _currentQuery;
        var criteria = AppliedCriteria;
        var offset = LoadedContacts.Count;

        try
        {
            IsSearching = true;
            var page = await _contactDataService.QueryAsync(
                query,
                criteria,
                Sort.Field,
                Sort.Ascending,
                offset: offset,
                pageSize: PageSize,
                includeEmailableCount: false,
                ct);

            // The page is discarded if the search was cancelled, the criteria instance or query
            // text changed, or the list length moved from the starting offset. For example, a
            // reset from 100 rows to 50 makes the 100-offset page stale.
            if (ct.IsCancellationRequested
                || !ReferenceEquals(criteria, AppliedCriteria)
                || query != _currentQuery
                || LoadedContacts.Count != offset)
            {
                return;
            }

            // An empty page still refreshes the match count and end flag, which covers contacts
            // removed since the first page was loaded.
            if (page.Contacts.Count == 0)
            {
                SearchResultsCount = page.MatchCount;
                IsEndOfList = LoadedContacts.Count >= page.MatchCount;
                return;
            }

            AppendLoadedContacts(page.Contacts);
            SearchResultsCount = page.MatchCount;
            IsEndOfList = LoadedContacts.Count >= page.MatchCount;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading next page");
        }
        finally
        {
            // IsSearching is cleared only if no newer search has replaced the source, because that
            // search owns the flag now.
            if (ReferenceEquals(_searchCts, cts))
                IsSearching = false;
        }
    }

    public void CancelContactUpdate() => _updateCts?.Cancel();

    [RelayCommand]
    private async Task UpdateContactsAsync()
    {
        // Refuses to start while offline, while anything else is busy, or while the session is
        // already running.
        if (IsNetworkActionDisabled || _crmUpdate.IsRunning)
            return;

        var cts = new CancellationTokenSource();
        _updateCts = cts;
        var showedCrmError = false;
        try
        {
            IsBusy = true;
            // Passes the session the steps to find the Salesforce team, wait on it, and download,
            // along with a callback for error messages. The callback records that a CRM error was
            // shown so the status is not cleared afterwards.
            await _crmUpdate.RunAsync(
                ct => _crmSync.FindSalesforceTeamAsync(ct),
                (team, ct) => _crmSync.WaitAsync(team, ct),
                async ct =>
                {
                    ct.ThrowIfCancellationRequested();
                    // The token is checked only before the download starts. The download call
                    // itself receives no token.
                    await _contactDownloader.UpdateUserContactsAsync(new Progress<int>());
                },
                message =>
                {
                    showedCrmError = true;
                    SetStatusMessage(message, isError: true);
                },
                cts.Token);

            // Nothing is refreshed when the user cancelled or the session reports that no download
            // took place.
            if (cts.IsCancellationRequested || !_crmUpdate.DidDownload)
                return;

            await UpdateTotalContactsCountAsync();
            await RefreshSavedFiltersFromServerAsync();
            await SearchContactsAsync();
            // Keeps a CRM error message on screen even if the refresh that follows succeeds.
            if (!showedCrmError)
                ClearStatusMessage();
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating contacts");
            SetStatusMessage(UserFacingNetworkMessage.ForFailure(ex, "Failed to update contacts."), isError: true);
        }
        finally
        {
            // Clears the shared field only if it still points at this run's source. The source
            // itself is always disposed.
            if (ReferenceEquals(_updateCts, cts))
                _updateCts = null;
            cts.Dispose();
            IsBusy = false;
        }
    }

    /// <summary>
    /// Downloading needs the network, but deleting does not. Deleting is only blocked by busy
    /// states, select mode and CRM activity.
    /// </summary>
    private bool CanDownloadAllContacts() => ActionsEnabled && !IsNetworkActionDisabled;

    private bool CanDeleteAllContacts() => ActionsEnabled && !IsSyncingFromCrm && !IsUpdateContactsRunning;

    [RelayCommand(CanExecute = nameof(CanDownloadAllContacts))]
    private async Task DownloadAllContactsAsync()
    {
        if (!await ConfirmDestructiveAsync(
                "Download All Contacts",
                "This will download all of your contacts from the server. Any existing local contacts will be replaced. This may take a few minutes.",
                "Download"))
        {
            return;
        }

        try
        {
            // A false result reports the downloader's last error text, or a generic message when
            // that text is blank. An exception takes the catch path instead. In both cases the
            // count, saved filters and list are refreshed before the status is set.
            var success = await _contactDownloader.ReloadAllUserContactsAsync(new Progress<int>());
            await UpdateTotalContactsCountAsync();
            await RefreshSavedFiltersFromServerAsync();
            await SearchContactsAsync();
            if (success)
            {
                ClearStatusMessage();
            }
            else
            {
                SetStatusMessage(
                    !string.IsNullOrWhiteSpace(_contactDownloader.LastFullDownloadError)
                        ? _contactDownloader.LastFullDownloadError
                        : "Failed to download contacts.",
                    isError: true);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading all contacts");
            SetStatusMessage(UserFacingNetworkMessage.ForFailure(ex, "Failed to download contacts."), isError: true);
        }
    }

    [RelayCommand(CanExecute = nameof(CanDeleteAllContacts))]
    private async Task DeleteAllContactsAsync()
    {
        if (!await ConfirmDestructiveAsync(
                "Delete All Contacts",
                "This will permanently delete all local contacts. This action cannot be undone.",
                "Delete"))
        {
            return;
        }

        try
        {
            IsBusy = true;
            await _contactDownloader.DeleteAllUserContactsAsync();
            // Resets the list and counts locally without re-querying, because the store was just
            // emptied.
            LoadedContacts = [];
            SearchResultsCount = 0;
            TotalContactsCount = 0;
            NoResults = false;
            SelectedContact = null;
            SetStatusMessage("All contacts deleted", isError: false);
            NotifyLeftPaneState();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting contacts");
            SetStatusMessage(UserFacingNetworkMessage.ForFailure(ex, "Failed to delete contacts."), isError: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private Task<bool> ConfirmDestructiveAsync(string title, string message, string primaryText) =>
        _dialogs.ConfirmAsync(title, message, primaryText, destructive: true);

    private bool _isSyncingFromCrm;
    private bool _isUpdateContactsRunning;
    private string _crmSyncDisplayName = "CRM";
    private string _updatingDetailText = Strings.Contacts_UpdatingDetail;

    /// <summary>
    /// Copies the session's state only when it differs from the mirrored fields, and raises
    /// property changes only for the values that moved, so repeated Changed events with no
    /// difference cost nothing.
    /// </summary>
    private void OnCrmUpdateChanged()
    {
        var syncChanged = _isSyncingFromCrm != _crmUpdate.IsSyncing;
        var runChanged = _isUpdateContactsRunning != _crmUpdate.IsRunning;
        var displayChanged = _crmSyncDisplayName != _crmUpdate.DisplayName;
        if (!syncChanged && !runChanged && !displayChanged)
            return;

        _isSyncingFromCrm = _crmUpdate.IsSyncing;
        _isUpdateContactsRunning = _crmUpdate.IsRunning;
        _crmSyncDisplayName = _crmUpdate.DisplayName;

        if (syncChanged) OnPropertyChanged(nameof(IsSyncingFromCrm));
        if (runChanged) OnPropertyChanged(nameof(IsUpdateContactsRunning));
        if (displayChanged) OnPropertyChanged(nameof(CrmSyncDisplayName));

        NotifyCrmPhase();
    }

    /// <summary>
    /// A CRM phase change affects the blocking chrome, network actions, the detail line and the
    /// destructive commands, so all four are refreshed together.
    /// </summary>
    private void NotifyCrmPhase()
    {
        NotifyLeftPaneState();
        OnPropertyChanged(nameof(IsNetworkActionDisabled));
        RefreshUpdatingDetail();
        NotifyDestructiveMenuCommands();
    }

    private void RefreshUpdatingDetail()
    {
        // A CRM sync shows its own text. Otherwise the text shows progress once it is above 0,
        // such as "1,200 / 5,000 contacts synced", and falls back to the default detail text.
        var detail = IsSyncingFromCrm
            ? UserContactCrmSyncRules.SyncingFrom(CrmSyncDisplayName)
            : UpdateProgress > 0
                ? $"{UpdateProgress:N0} / {UpdateTotal:N0} contacts synced"
                : Strings.Contacts_UpdatingDetail;
        // Skips the notification when the text is unchanged, because progress ticks call this
        // often.
        if (string.Equals(detail, _updatingDetailText, StringComparison.Ordinal))
            return;
        _updatingDetailText = detail;
        OnPropertyChanged(nameof(UpdatingDetailText));
    }

    /// <summary>
    /// The generated commands re-check CanDownloadAllContacts and CanDeleteAllContacts only when
    /// told to, so every busy-flag or connectivity change calls this.
    /// </summary>
    private void NotifyDestructiveMenuCommands()
    {
        DownloadAllContactsCommand.NotifyCanExecuteChanged();
        DeleteAllContactsCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private Task SortByNameAsync() => SortByAsync("Name", defaultAscending: true);

    [RelayCommand]
    private Task SortByEmailAsync() => SortByAsync("Email", defaultAscending: true);

    [RelayCommand]
    private Task SortByCompanyAsync() => SortByAsync("Company", defaultAscending: true);

    [RelayCommand]
    private Task SortByLocationAsync() => SortByAsync("Location", defaultAscending: true);

    [RelayCommand]
    private Task SortByDesignationAsync() => SortByAsync("Designation", defaultAscending: true);

    [RelayCommand]
    private Task SortBySpecialtyAsync() => SortByAsync("Specialty", defaultAscending: true);

    [RelayCommand]
    private Task SortByLeadSourceAsync() => SortByAsync("LeadSource", defaultAscending: true);

    [RelayCommand]
    private Task SortByNpiAsync() => SortByAsync("Npi", defaultAscending: true);

    [RelayCommand]
    private Task SortByLevelAsync() => SortByAsync("Level", defaultAscending: true);

    [RelayCommand]
    private Task SortByTierAsync() => SortByAsync("Tier", defaultAscending: true);

    [RelayCommand]
    private Task SortBySegmentAsync() => SortByAsync("Segment", defaultAscending: true);

    /// <summary>
    /// Date sorts start newest-first, while text fields start ascending.
    /// </summary>
    [RelayCommand]
    private Task SortByLastContactedAsync() => SortByAsync("LastContacted", defaultAscending: false);

    [RelayCommand]
    private Task SortByUpdatedAsync() => SortByAsync("UpdatedAt", defaultAscending: false);

    [RelayCommand]
    private Task SortByCreatedAsync() => SortByAsync("CreatedAt", defaultAscending: false);

    /// <summary>
    /// Toggles the direction when the field is already active, or switches to the field with its
    /// default direction. The search then reloads from offset 0.
    /// </summary>
    private async Task SortByAsync(string field, bool defaultAscending)
    {
        Sort.ToggleOrSet(field, defaultAscending);
        await SearchContactsAsync();
    }

    /// <summary>
    /// Typing alone runs no search. Only clearing the box after a search with text re-runs the
    /// search, without awaiting it.
    /// </summary>
    partial void OnSearchTextChanged(string value)
    {
        NotifyFilterUi();
        if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(_currentQuery))
            SearchContactsCommand.ExecuteAsync(null);
    }

    partial void OnIsSearchingChanged(bool value)
    {
        OnPropertyChanged(nameof(ActionsEnabled));
        OnPropertyChanged(nameof(IsNetworkActionDisabled));
        OnPropertyChanged(nameof(ShowSelectForEmailListButton));
        OnPropertyChanged(nameof(ShowNewContactButton));
        NotifyDestructiveMenuCommands();
    }

    /// <summary>
    /// An update can switch the left pane into or out of the blocking state, so the pane flags are
    /// refreshed along with the action flags.
    /// </summary>
    partial void OnIsUpdatingChanged(bool value)
    {
        NotifyLeftPaneState();
        OnPropertyChanged(nameof(ActionsEnabled));
        OnPropertyChanged(nameof(IsNetworkActionDisabled));
        OnPropertyChanged(nameof(ShowNewContactButton));
        NotifyDestructiveMenuCommands();
    }

    partial void OnIsDownloadingChanged(bool value)
    {
        NotifyLeftPaneState();
        OnPropertyChanged(nameof(ActionsEnabled));
        OnPropertyChanged(nameof(IsNetworkActionDisabled));
        OnPropertyChanged(nameof(ShowNewContactButton));
        NotifyDestructiveMenuCommands();
    }

    partial void OnUpdateProgressChanged(int value) => RefreshUpdatingDetail();
    partial void OnUpdateTotalChanged(int value) => RefreshUpdatingDetail();

    partial void OnSearchResultsCountChanged(int value) => OnPropertyChanged(nameof(PaginationText));

    /// <summary>
    /// The store count feeds the empty state and the blocking chrome, so every pane flag is
    /// re-raised.
    /// </summary>
    partial void OnTotalContactsCountChanged(int value) => NotifyLeftPaneState();

    partial void OnDownloadProgressChanged(int value) => NotifyDownloadProgressUi();
    partial void OnDownloadTotalChanged(int value) => NotifyDownloadProgressUi();

    partial void OnNoResultsChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowContactList));
        OnPropertyChanged(nameof(ShowNoResultsPanel));
    }

    partial void OnCanCreateContactsChanged(bool value) => OnPropertyChanged(nameof(ShowNewContactButton));

    /// <summary>
    /// Select mode hides the normal actions and the Add All action, so action, chrome, command and
    /// filter flags all change.
    /// </summary>
    partial void OnIsSelectModeChanged(bool value)
    {
        OnPropertyChanged(nameof(ActionsEnabled));
        OnPropertyChanged(nameof(ShowSelectModeChrome));
        OnPropertyChanged(nameof(ShowSelectForEmailListButton));
        OnPropertyChanged(nameof(ShowNewContactButton));
        OnPropertyChanged(nameof(CanConfirmAddToList));
        NotifyDestructiveMenuCommands();
        NotifyFilterUi();
    }

    partial void OnSelectedForListCountChanged(int value)
    {
        OnPropertyChanged(nameof(AddToListButtonLabel));
        OnPropertyChanged(nameof(CanConfirmAddToList));
    }

    partial void OnCanUseEmailListSelectChanged(bool value) =>
        OnPropertyChanged(nameof(ShowSelectForEmailListButton));

    partial void OnEmailableMatchCountChanged(int value) => NotifyFilterUi();

    [RelayCommand]
    private async Task ClearSearchAsync()
    {
        SearchText = string.Empty;
        await SearchContactsAsync();
    }

    /// <summary>
    /// Normalizes the criteria first, and keeps the chosen saved-filter id only when its stored
    /// criteria match the normalized result.
    /// </summary>
    public Task ApplyFiltersAsync(UserContactSearchCriteria criteria, int? selectedSavedFilterId)
    {
        var normalized = criteria.Normalized();
        SetAppliedFilter(normalized, SavedFilterIdIfMatch(selectedSavedFilterId, normalized));
        return SearchContactsAsync();
    }

    public Task ResetFieldFiltersAsync()
    {
        SetAppliedFilter(new UserContactSearchCriteria(), null);
        return SearchContactsAsync();
    }

    [RelayCommand]
    public Task ResetSearchAndFiltersAsync()
    {
        SetAppliedFilter(new UserContactSearchCriteria(), null);
        SearchText = string.Empty;
        return SearchContactsAsync();
    }

    /// <summary>
    /// Clears the search text, criteria and emailable count without running a search of its own.
    /// </summary>
    public void ClearVisitFilters()
    {
        SetAppliedFilter(new UserContactSearchCriteria(), null);
        SearchText = string.Empty;
        EmailableMatchCount = 0;
        _currentQuery = string.Empty;
    }

    /// <summary>
    /// Uses the live SearchText rather than the snapshot from the last search, together with the
    /// applied criteria, and returns only emailable contacts.
    /// </summary>
    public Task<IReadOnlyList<int>> FetchMatchingEmailableIdsAsync(CancellationToken cancellationToken = default) =>
        _contactDataService.FetchMatchingIdsAsync(
            SearchText ?? string.Empty,
            AppliedCriteria,
            requiringEmailable: true,
            cancellationToken: cancellationToken);

    /// <summary>
    /// Errors go to the info bar and ErrorMessage. A success clears any error and shows transient
    /// feedback instead.
    /// </summary>
    private void SetStatusMessage(string message, bool isError)
    {
        if (isError)
        {
            StatusInfoBarSeverity = InfoBarSeverity.Error;
            StatusInfoBarTitle = "Error";
            ErrorMessage = message;
            OnPropertyChanged(nameof(HasError));
            return;
        }

        ClearStatusMessage();
        _successFeedback.ShowSuccess(message);
    }

    private void ClearStatusMessage()
    {
        ErrorMessage = null;
        OnPropertyChanged(nameof(HasError));
    }

    /// <summary>
    /// Suppresses the per-property chip refresh while both values change, so the match is computed
    /// once against the final id and criteria pair.
    /// </summary>
    private void SetAppliedFilter(UserContactSearchCriteria criteria, int? savedFilterId)
    {
        _suppressSavedFilterNotify = true;
        AppliedSavedFilterId = savedFilterId;
        AppliedCriteria = criteria;
        _suppressSavedFilterNotify = false;
        RefreshMatchingSavedFilterName();
        NotifyFilterUi();
    }

    partial void OnAppliedCriteriaChanged(UserContactSearchCriteria value) =>
        RefreshSavedFilterChip();

    partial void OnAppliedSavedFilterIdChanged(int? value) =>
        RefreshSavedFilterChip();

    private void RefreshSavedFilterChip()
    {
        // Inside SetAppliedFilter, the refresh is left to that method, which runs it once both
        // values are set.
        if (_suppressSavedFilterNotify)
            return;
        RefreshMatchingSavedFilterName();
        NotifyFilterUi();
    }

    public Task ReloadSavedFiltersForSheetAsync() => ReloadSavedFiltersAsync();

    /// <summary>
    /// A name that is blank after trimming returns Empty without any call, and being offline
    /// returns a failure. After a successful create, the list is reloaded and the new id is
    /// returned as the selection.
    /// </summary>
    public async Task<SavedFilterMutation> CreateSavedFilterAsync(
        string name,
        UserContactSearchCriteria draft)
    {
        var trimmed = name.Trim();
        if (trimmed.Length == 0)
            return SavedFilterMutation.Empty;
        if (!CanMutateSavedFilters)
            return SavedFilterMutation.Failed("A connection is required to save, update, or delete filters.");

        try
        {
            var saved = await _savedFilters.CreateAsync(trimmed, draft.Normalized());
            await ReloadSavedFiltersAsync();
            return SavedFilterMutation.Ok(_savedFilterRows, saved.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Create saved contact filter failed");
            return SavedFilterMutation.Failed(UserContactSearchFilterService.WriteError(ex));
        }
    }

    public async Task<SavedFilterMutation> UpdateSavedFilterAsync(
        int id,
        string name,
        UserContactSearchCriteria draft)
    {
        var trimmed = name.Trim();
        if (trimmed.Length == 0)
            return SavedFilterMutation.Empty;
        if (!CanMutateSavedFilters)
            return SavedFilterMutation.Failed("A connection is required to save, update, or delete filters.");

        // The update needs the entity from the locally loaded rows. An id that is not found
        // locally fails without calling the service.
        var existing = FindSavedFilter(id);
        if (existing is null)
            return SavedFilterMutation.Failed("Could not save the filter. Try again.");

        try
        {
            var saved = await _savedFilters.UpdateAsync(existing, trimmed, draft.Normalized());
            await ReloadSavedFiltersAsync();
            // After editing the applied filter, its id stays only if the applied criteria still
            // equal the edited criteria.
            if (AppliedSavedFilterId == id)
                AppliedSavedFilterId = SavedFilterIdIfMatch(saved.Id, AppliedCriteria);
            return SavedFilterMutation.Ok(_savedFilterRows, saved.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Update saved contact filter failed");
            return SavedFilterMutation.Failed(UserContactSearchFilterService.WriteError(ex));
        }
    }

    public async Task<SavedFilterMutation> DeleteSavedFilterAsync(int id)
    {
        if (!CanMutateSavedFilters)
            return SavedFilterMutation.Failed("A connection is required to save, update, or delete filters.");

        try
        {
            await _savedFilters.DeleteAsync(id);
            // Deleting the applied filter drops its id before the reload, and the criteria stay
            // applied.
            if (AppliedSavedFilterId == id)
            {
                AppliedSavedFilterId = null;
            }

            await ReloadSavedFiltersAsync();
            return SavedFilterMutation.Ok(_savedFilterRows, selectedId: null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Delete saved contact filter failed");
            return SavedFilterMutation.Failed(UserContactSearchFilterService.WriteError(ex));
        }
    }

    /// <summary>
    /// Name shown on the first chip. It is set only while the applied id's stored criteria equal
    /// AppliedCriteria.
    /// </summary>
    private string? _matchingSavedFilterName;
    private bool _suppressSavedFilterNotify;

    /// <summary>
    /// Clears the name when no id is applied or the id is missing from the loaded rows. Otherwise
    /// it compares the stored filter data with the applied criteria field by field.
    /// </summary>
    private void RefreshMatchingSavedFilterName()
    {
        if (AppliedSavedFilterId is not int id)
        {
            _matchingSavedFilterName = null;
            return;
        }

        var entity = FindSavedFilter(id);
        if (entity is null)
        {
            _matchingSavedFilterName = null;
            return;
        }

        var saved = UserContactSearchFilterMapping.CriteriaFrom(entity.FilterData);
        _matchingSavedFilterName = UserContactSearchFilterMapping.SameFields(saved, AppliedCriteria)
            ? entity.Name
            : null;
    }

    /// <summary>
    /// Returns the id only when it exists locally and its stored criteria equal the given criteria,
    /// and returns null otherwise.
    /// </summary>
    private int? SavedFilterIdIfMatch(int? id, UserContactSearchCriteria applied)
    {
        if (id is not int selectedId)
            return null;
        var entity = FindSavedFilter(selectedId);
        if (entity is null)
            return null;
        var saved = UserContactSearchFilterMapping.CriteriaFrom(entity.FilterData);
        return UserContactSearchFilterMapping.SameFields(saved, applied)
            ? selectedId
            : null;
    }

    /// <summary>
    /// Linear search over the loaded rows by id. It returns the first match, or null when the id is
    /// absent.
    /// </summary>
    private UserContactSearchFilterEntity? FindSavedFilter(int id)
    {
        foreach (var f in _savedFilterRows)
        {
            if (f.Id == id)
                return f;
        }

        return null;
    }

    /// <summary>
    /// Without both a user id and a team id, the list is emptied. Otherwise the list is cleared
    /// only after the await returns, so it is never empty while the load is pending.
    /// </summary>
    private async Task ReloadSavedFiltersAsync()
    {
        if (_settings.UserId is not { } userId || _settings.TeamId is not { } teamId)
        {
            _savedFilterRows.Clear();
        }
        else
        {
            var filters = await _savedFilters.ListAsync(userId, teamId);
            _savedFilterRows.Clear();
            _savedFilterRows.AddRange(filters);
        }

        // Drops an applied id whose filter no longer exists, so the chip and sheet don't point at
        // a deleted row.
        if (AppliedSavedFilterId is int selected && FindSavedFilter(selected) is null)
            AppliedSavedFilterId = null;

        RefreshMatchingSavedFilterName();
        NotifyFilterUi();
    }

    private async Task RefreshSavedFiltersFromServerAsync()
    {
        // Does nothing when offline. A failed server download only logs a warning, and the local
        // reload still runs.
        if (!_connectivity.IsConnected)
            return;
        try
        {
            await _savedFilters.DownloadAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Saved contact filter refresh failed");
        }

        await ReloadSavedFiltersAsync();
    }
}
