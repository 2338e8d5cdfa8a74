/*
 * Drives the compose screen's recipient picker, in which the sender either adds individual To
 * recipients from contact search or attaches one or more email lists. The two modes are mutually
 * exclusive in the UI. InitializeAsync must run first: it binds the shared
 * SendEmailComposeSession, reads team capabilities, loads prefilled contacts and lists, then
 * evaluates the US-state gate and the list merge preview. Typing runs a debounced local search,
 * and may then run a server search. Each add command runs the contact through an optional US-state
 * edit and then through recipient preparation before it is added to the session. Every change to
 * the session is followed by RefreshRecipientsUi, which rebuilds the bound collections and the
 * footer from the session.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Models.Responses;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Services;
using System.Collections.ObjectModel;

namespace ZaltaNix.ViewModels;

/// <summary>
/// Compose recipient picker: non-sticky <c>To:</c> list plus separate attach-list (distribution list) slot.
/// </summary>
public sealed partial class SendEmailComposeRecipientsViewModel : BaseViewModel
{
    /// <summary>
    /// Row cap passed to the broad local contact search. An exact-email hit is used as returned,
    /// without this cap.
    /// </summary>
    public const int ResultLimit = 50;
    /// <summary>
    /// Queries shorter than this after trimming never search. They clear the result panels instead.
    /// </summary>
    public const int MinimumLocalSearchLength = 2;
    /// <summary>
    /// Passed to SendEmailComposeRecipientSearch.ShouldSearchRemote as the remote threshold, so a
    /// two-character query can search locally but not on the server.
    /// </summary>
    public const int MinimumRemoteSearchLength = 3;
    /// <summary>
    /// Delay between the last keystroke and the search it triggers. SearchNowAsync bypasses it with
    /// a delay of zero.
    /// </summary>
    private const int SearchDebounceMs = 350;

    private readonly UserContactDataService _contacts;
    private readonly EmailListDataService _emailLists;
    private readonly IConnectivityService _connectivity;
    private readonly ITeamCapabilitiesService _teamCapabilities;
    private readonly IZaltaNixApi _api;
    private readonly Contracts.ISettingsService _settings;
    private readonly Microsoft.Extensions.Logging.ILogger<SendEmailComposeRecipientsViewModel> _logger;
    private readonly SearchDebouncer _searchDebounce = new();
    /// <summary>
    /// Maps remote result ids to the full server responses. After filtering it holds only the rows
    /// shown in RemoteSearchResults, so AddRemoteContactAsync can reject any id that is not on
    /// screen.
    /// </summary>
    private readonly Dictionary<int, UserContactResponse> _remoteById = new();
    /// <summary>
    /// Maps local result ids to their entities so AddContactAsync can skip a database lookup. It is
    /// also seeded by RememberLocalContact and by a successful US-state edit.
    /// </summary>
    private readonly Dictionary<int, UserContactEntity> _localById = new();
    /// <summary>
    /// Set only when both prefill and list loading finish without cancellation. A cancelled hydrate
    /// therefore retries on the next call, and InitializeAsync resets the flag for each new
    /// session.
    /// </summary>
    private bool _didHydrate;
    /// <summary>
    /// Created lazily through the RecipientPrepare property.
    /// </summary>
    private SendEmailComposeRecipientPrepare? _recipientPrepare;

    public SendEmailComposeRecipientsViewModel(
        UserContactDataService contacts,
        EmailListDataService emailLists,
        IConnectivityService connectivity,
        ITeamCapabilitiesService teamCapabilities,
        IZaltaNixApi api,
        Contracts.ISettingsService settings,
        Microsoft.Extensions.Logging.ILogger<SendEmailComposeRecipientsViewModel> logger)
    {
        _contacts = contacts;
        _emailLists = emailLists;
        _connectivity = connectivity;
        _teamCapabilities = teamCapabilities;
        _api = api;
        _settings = settings;
        _logger = logger;
        Title = "Add Recipients";
    }

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private bool _isSearching;

    [ObservableProperty]
    private bool _isSearchingRemote;

    [ObservableProperty]
    private bool _hasSearched;

    [ObservableProperty]
    private bool _isLoadingLists;

    [ObservableProperty]
    private bool _isListMode;

    [ObservableProperty]
    private string? _listChipLabel;

    [ObservableProperty]
    private bool _showChangeLists;

    [ObservableProperty]
    private string _removeListButtonText = "Remove List";

    [ObservableProperty]
    private bool _showChips;

    [ObservableProperty]
    private bool _showEmptyToHint;

    [ObservableProperty]
    private string? _footerMessage;

    [ObservableProperty]
    private bool _hasFooterMessage;

    [ObservableProperty]
    private bool _isHardBlockFooter;

    [ObservableProperty]
    private string? _prefillNotice;

    [ObservableProperty]
    private bool _hasPrefillNotice;

    [ObservableProperty]
    private bool _showSearchResults;

    [ObservableProperty]
    private bool _showNoResults;

    [ObservableProperty]
    private bool _showRemoteResults;

    [ObservableProperty]
    private string? _remoteSearchError;

    [ObservableProperty]
    private bool _hasRemoteSearchError;

    [ObservableProperty]
    private bool _showAddTypedEmail;

    [ObservableProperty]
    private string _addTypedEmailLabel = string.Empty;

    [ObservableProperty]
    private bool _canCreateContacts;

    [ObservableProperty]
    private string _crmDeniedMessage = UserContactCreateAccess.ContactMustComeFromCrmMessage(null);

    [ObservableProperty]
    private bool _isAddingTypedEmail;

    [ObservableProperty]
    private int? _addingRemoteContactId;

    [ObservableProperty]
    private bool _isVerifyingRecipient;

    [ObservableProperty]
    private bool _isEmailVerificationAvailable;

    [ObservableProperty]
    private bool _showSendToList = true;

    [ObservableProperty]
    private bool _showRemoveList;

    [ObservableProperty]
    private bool _showRemoveAll;

    [ObservableProperty]
    private string? _recipientStatusText;

    [ObservableProperty]
    private bool _hasRecipientStatus;

    [ObservableProperty]
    private string _emptyToHint = "Recipients you add appear here. Search your contacts below to add them.";

    public ObservableCollection<SendEmailComposeRecipient> Recipients { get; } = new();
    public ObservableCollection<SendEmailComposeAttachedList> AttachedLists { get; } = new();
    public ObservableCollection<UserContactDisplayData> SearchResults { get; } = new();
    public ObservableCollection<UserContactDisplayData> RemoteSearchResults { get; } = new();
    public ObservableCollection<EmailListEntity> AvailableLists { get; } = new();

    public SendEmailComposeSession Session => _session;

    /// <summary>
    /// Starts as an empty session so the bindings work before InitializeAsync or
    /// BindSessionForTests replaces it.
    /// </summary>
    private SendEmailComposeSession _session = new(null);

    /// <summary>Optional hook — host navigates to contact create and returns the new row (or null if cancelled).</summary>
    public Func<string, Task<UserContactEntity?>>? RequestCreateContact { get; set; }

    /// <summary>Optional hook — host opens contact edit for US-state recovery; returns the saved row (or null if cancelled).</summary>
    public Func<UserContactEntity, Task<UserContactEntity?>>? RequestEditContact { get; set; }

    /// <summary>Contact id being remediated for US state before Add To (contact-search or typed-email new contact).</summary>
    public int? ContactPendingUsStateEdit { get; private set; }

    /// <summary>Non-null while holding Add To navigation because the matched contact lacks a US state.</summary>
    public string? UsStateAddNotice { get; private set; }

    /// <summary>Binds an owned compose session and hydrates chips, attach list, and prefill contacts.</summary>
    public async Task InitializeAsync(SendEmailComposeSession session, CancellationToken ct = default)
    {
        // A null session throws before any state is touched.
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _session.IsEmailVerificationAvailable = _settings.CanVerifyEmails;
        IsEmailVerificationAvailable = _session.IsEmailVerificationAvailable;
        // Clearing the flag makes HydrateIfNeededAsync below load prefill and lists for this
        // session, even if an earlier session was already hydrated.
        _didHydrate = false;
        SearchText = string.Empty;
        ClearLocalResults();
        ClearRemoteState();
        HasSearched = false;
        PrefillNotice = null;
        HasPrefillNotice = false;
        // If capabilities fail to load, the fallback lets the user create contacts and drops the
        // US-state requirement, so the picker still works offline.
        try
        {
            var caps = await _teamCapabilities.GetAsync(ct);
            CanCreateContacts = caps.CanCreateContacts;
            CrmDeniedMessage = UserContactCreateAccess.ContactMustComeFromCrmMessage(caps.CrmDisplayName);
            _session.RequiresUsState = caps.UserContactUsStateRequired;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Team capabilities unavailable; default create-contacts true");
            CanCreateContacts = true;
            CrmDeniedMessage = UserContactCreateAccess.ContactMustComeFromCrmMessage(null);
            _session.RequiresUsState = false;
        }

        // Shows the session's existing chips and lists at once, before the slower hydration awaits
        // complete.
        RefreshRecipientsUi();
        await HydrateIfNeededAsync(ct);
        // The gate runs after hydration so that prefilled recipients are included in its
        // evaluation.
        if (!ct.IsCancellationRequested)
            await RefreshUsStateGateAsync(ct);
        if (ct.IsCancellationRequested)
            return;
        // The merge preview runs last. It is skipped when the token is cancelled.
        await RefreshListMergePreviewAsync(ct);
    }

    /// <summary>Loads lists and prefilled contacts. Safe to call again if participant updates land before first use.</summary>
    public async Task HydrateIfNeededAsync(CancellationToken ct = default)
    {
        // Repeat calls are no-ops once a hydrate has completed.
        if (_didHydrate)
            return;

        // Prefill contacts resolve before lists load. A cancellation between the two steps leaves
        // _didHydrate false.
        await ResolvePrefillContactsAsync(ct);
        if (ct.IsCancellationRequested)
            return;

        await LoadListsAsync(ct);
        if (ct.IsCancellationRequested)
            return;

        _didHydrate = true;
        RefreshRecipientsUi();
    }

    private async Task ResolvePrefillContactsAsync(CancellationToken ct)
    {
        // Each prefilled id is looked up through the contact service, which is told the current
        // connectivity. The helper returns how many ids could not be resolved.
        var missing = await RecipientPrepare.HydratePrefillContactsAsync(
            _session,
            (id, token) => _contacts.GetOrFetchContactByIdAsync(id, _connectivity.IsConnected, token),
            ct);
        if (ct.IsCancellationRequested)
            return;
        // The notice is only set here. It is cleared by InitializeAsync, not by a later successful
        // hydrate.
        if (missing > 0)
        {
            PrefillNotice = "A prefilled recipient couldn't be loaded. " +
                            "Add them from your contacts or try again when online.";
            HasPrefillNotice = true;
        }
    }

    private async Task LoadListsAsync(CancellationToken ct)
    {
        IsLoadingLists = true;
        try
        {
            // The session's current list ids are passed to the picker query along with three null
            // arguments.
            var lists = await _emailLists.GetListsForPickerAsync(null, null, null, _session.EmailListIds, ct);
            AvailableLists.Clear();
            foreach (var list in lists)
                AvailableLists.Add(list);

            var byId = lists.ToDictionary(l => l.Id);
            // Three cases. With no attached list, a prefilled EmailListId that matches a loaded
            // list becomes the attachment. With lists already attached, each one is refreshed from
            // the loaded metadata, and a list that was not loaded is kept as is. In any other case
            // nothing changes.
            if (_session.AttachedLists.Count == 0
                && _session.EmailListId is { } prefilledId
                && byId.TryGetValue(prefilledId, out var backing))
            {
                _session.SetAttachedList(SendEmailComposeAttachedList.FromEntity(backing));
            }
            else if (_session.AttachedLists.Count > 0)
            {
                var refreshed = _session.AttachedLists
                    .Select(l => byId.TryGetValue(l.Id, out var backing)
                        ? SendEmailComposeAttachedList.FromEntity(backing)
                        : l)
                    .ToList();
                // Writes back only when some entry differs, which avoids a redundant session
                // update when nothing changed.
                if (!SameListMetadata(refreshed, _session.AttachedLists))
                    _session.SetAttachedLists(refreshed);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates to the caller. Any other failure empties the picker but
            // leaves the session's attached lists untouched.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load email lists for compose recipients");
            AvailableLists.Clear();
        }
        finally
        {
            IsLoadingLists = false;
        }
    }

    /// <summary>
    /// Fire-and-forget on every keystroke. The debouncer decides which call actually searches.
    /// </summary>
    partial void OnSearchTextChanged(string value) => _ = DebouncedSearchAsync(value);

    private async Task DebouncedSearchAsync(string raw)
    {
        // Scheduling happens before the length check, so even a keystroke that shortens the query
        // below the threshold replaces any pending search.
        var ct = _searchDebounce.Schedule(SearchDebounceMs);
        var query = raw.Trim();
        // Same threshold as MinimumLocalSearchLength. A short query clears the panels at once,
        // without waiting out the delay.
        if (query.Length < 2)
        {
            ClearSearchPresentationState();
            return;
        }

        // When the wait reports false, this call ends without searching.
        if (!await _searchDebounce.WaitAsync())
            return;

        await SearchContactsAsync(query, ct);
    }

    [RelayCommand]
    private async Task SearchNowAsync()
    {
        // A zero delay replaces any pending debounced search with this immediate one, and no wait
        // is needed.
        var ct = _searchDebounce.Schedule(0);
        await SearchContactsAsync(SearchText.Trim(), ct);
    }

    /// <summary>Cancels the debounced search timer and in-flight search work. Call before attach navigates away.</summary>
    public void CancelPendingWork() => _searchDebounce.Cancel();

    /// <summary>
    /// Runs the local search and then, when ShouldSearchRemote allows it, the server search. Both
    /// steps share the same token and the same staleness check against SearchText.
    /// </summary>
    private async Task SearchContactsAsync(string query, CancellationToken ct)
    {
        if (query.Length < MinimumLocalSearchLength)
        {
            ClearSearchPresentationState();
            return;
        }

        IsSearching = true;
        HasSearched = true;
        // Old server rows and errors are dropped before the new query starts, so they never sit
        // beside fresh local rows.
        ClearRemoteState();

        // An email-shaped query first looks for an exact address match. If any contact matches,
        // those rows are shown and the broad search is skipped.
        var looksLikeEmail = ValidationHelper.IsValidEmail(query);
        // Ids already in the To list are excluded from the local search and from the server search
        // alike.
        var exclude = _session.RecipientContactIds;

        try
        {
            if (looksLikeEmail)
            {
                var exact = await _contacts.SearchExactEmailForComposeAsync(query, exclude, ct);
                if (ct.IsCancellationRequested)
                    return;
                // If the text changed while the search was awaited, the result is discarded so a
                // slower old query can't overwrite newer results.
                if (!string.Equals(SearchText.Trim(), query, StringComparison.Ordinal))
                    return;
                if (exact.Count > 0)
                {
                    ReplaceLocalResults(exact);
                    return;
                }
            }

            // The broad search also handles an email-shaped query that had no exact match.
            var rows = await _contacts.SearchForComposeAsync(query, exclude, ResultLimit, ct);
            if (ct.IsCancellationRequested)
                return;
            if (!string.Equals(SearchText.Trim(), query, StringComparison.Ordinal))
                return;
            ReplaceLocalResults(rows);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Compose recipient search failed");
            // A failed local search shows no local rows but still falls through to the remote
            // decision below.
            ClearLocalResults();
        }
        finally
        {
            IsSearching = false;
            // Local results populated — notify immediately so the remote panel opens before the server call.
            NotifySearchPanels();
        }

        // Reached only when the try block did not return early. A cancelled, stale or exact-hit
        // search ends in the finally above and never reaches the server.
        if (!SendEmailComposeRecipientSearch.ShouldSearchRemote(
                query, looksLikeEmail, SearchResults.Count, _connectivity.IsConnected, MinimumRemoteSearchLength))
        {
            NotifySearchPanels();
            return;
        }

        await SearchRemoteContactsAsync(query, looksLikeEmail, exclude, ct);
    }

    /// <summary>
    /// Fetches server matches, drops rows already present locally, and applies the display filter.
    /// It stores the surviving responses so AddRemoteContactAsync can persist one of them.
    /// </summary>
    private async Task SearchRemoteContactsAsync(
        string query,
        bool prefersExactEmail,
        IReadOnlyCollection<int> exclude,
        CancellationToken ct)
    {
        IsSearchingRemote = true;
        // Start the remote spinner immediately.
        NotifySearchPanels();
        try
        {
            var remote = await _contacts.SearchServerForComposeAsync(query, exclude, ct);
            if (ct.IsCancellationRequested)
                return;
            if (!string.Equals(SearchText.Trim(), query, StringComparison.Ordinal))
                return;

            // A contact found both locally and on the server is listed only once, in the local
            // panel.
            var localIds = SearchResults.Select(r => r.Id).ToHashSet();
            // Previous remote rows are cleared only after a current response arrives, so a stale
            // or cancelled call leaves them in place.
            _remoteById.Clear();
            RemoteSearchResults.Clear();

            var display = new List<UserContactDisplayData>();
            foreach (var row in remote)
            {
                if (localIds.Contains(row.Id))
                    continue;
                _remoteById[row.Id] = row;
                display.Add(FromResponse(row));
            }

            var filtered = SendEmailComposeRecipientSearch.RemoteDisplayResults(
                query, prefersExactEmail, display);
            var displayIds = filtered.Select(r => r.Id).ToHashSet();
            // ToList copies the keys before removal, because changing a dictionary while
            // enumerating its Keys throws.
            foreach (var id in _remoteById.Keys.Where(id => !displayIds.Contains(id)).ToList())
                _remoteById.Remove(id);

            foreach (var r in filtered)
                RemoteSearchResults.Add(r);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Remote compose search failed");
            // An error for a query that is no longer current is only logged and never shown.
            if (!string.Equals(SearchText.Trim(), query, StringComparison.Ordinal))
                return;
            RemoteSearchError = "Couldn't search the server. Showing local results only.";
            HasRemoteSearchError = true;
        }
        finally
        {
            IsSearchingRemote = false;
            // Remote results arrived — update panels so results appear and spinner hides.
            NotifySearchPanels();
        }
    }

    /// <summary>
    /// Adds a contact from the local results. If the US state is missing it routes through the edit
    /// hook, then prepares the recipient and adds it.
    /// </summary>
    [RelayCommand]
    private async Task AddContactAsync(UserContactDisplayData? contact)
    {
        // A row without an email address can't become a recipient, so the click is ignored.
        if (contact is null || string.IsNullOrWhiteSpace(contact.Email))
            return;

        UserContactEntity? local;
        // Prefers the entity cached by the last search, and falls back to loading it by id.
        if (!_localById.TryGetValue(contact.Id, out local) && _contacts is not null)
            local = await _contacts.GetContactByIdAsync(contact.Id);

        if (local is not null && NeedsUsState(local.Country, local.AdministrativeArea))
        {
            local = await EditUntilUsStateSatisfiedAsync(local);
            if (local is null)
                return;
        }
        else if (local is null && _session.RequiresUsState)
        {
            // Without a local row the US state can't be checked; hold the add.
            SetUsStateHold(contact.Id);
            RefreshRecipientsUi();
            return;
        }

        // Without a local row the recipient is built from the display data, with its two remaining
        // fields set to null.
        var candidate = local is not null
            ? ToRecipient(local)
            : new SendEmailComposeRecipient(contact.Id, contact.Name, contact.Email, null, null);

        // Preparation runs before the session changes. If it throws, nothing is added and the
        // search stays as it was.
        var added = await PrepareRecipientAsync(candidate);
        _session.AddRecipient(added);
        ClearUsStateAddHold();
        ClearSearchAfterAdd();
        RefreshRecipientsUi();
        await RefreshUsStateGateAsync();
    }

    [RelayCommand]
    private async Task AddRemoteContactAsync(UserContactDisplayData? contact)
    {
        // Only one remote add runs at a time. AddingRemoteContactId blocks re-entry until the
        // finally clears it.
        if (contact is null || AddingRemoteContactId is not null)
            return;
        if (!_remoteById.TryGetValue(contact.Id, out var response))
            return;

        AddingRemoteContactId = contact.Id;
        try
        {
            // A null result means the server row can't be owned by this user, so the row is
            // removed from the panel and from the map.
            var entity = await _contacts.PersistOwnedContactAsync(response);
            if (entity is null)
            {
                RemoteSearchError = "That contact isn't available to you.";
                HasRemoteSearchError = true;
                RemoteSearchResults.Remove(contact);
                _remoteById.Remove(contact.Id);
                return;
            }

            if (NeedsUsState(entity.Country, entity.AdministrativeArea))
            {
                entity = await EditUntilUsStateSatisfiedAsync(entity);
                // A cancelled or unsuccessful state edit ends the add, and the search results stay
                // visible.
                if (entity is null)
                    return;
            }

            var added = await PrepareRecipientAsync(ToRecipient(entity));
            _session.AddRecipient(added);
            ClearUsStateAddHold();
            ClearSearchAfterAdd();
            RefreshRecipientsUi();
            await RefreshUsStateGateAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to add remote contact {ContactId}", contact.Id);
            RemoteSearchError = "Couldn't add that contact. Try again.";
            HasRemoteSearchError = true;
        }
        finally
        {
            AddingRemoteContactId = null;
        }
    }

    [RelayCommand]
    private async Task AddTypedEmailAsync()
    {
        var email = SearchText.Trim();
        // The text must still be a valid email, and a second tap while an add is running is
        // ignored.
        if (!ValidationHelper.IsValidEmail(email) || IsAddingTypedEmail)
            return;
        // The checks run in order: the capability first, then connectivity, each shown as the
        // remote error line.
        if (!CanCreateContacts)
        {
            RemoteSearchError = CrmDeniedMessage;
            HasRemoteSearchError = true;
            return;
        }

        if (!_connectivity.IsConnected)
        {
            RemoteSearchError = UserFacingNetworkMessage.NotConnected;
            HasRemoteSearchError = true;
            return;
        }

        IsAddingTypedEmail = true;
        try
        {
            UserContactEntity? entity;
            // When the host supplies a create page, it owns contact creation. A cancelled create
            // also clears any US-state hold.
            if (RequestCreateContact is not null)
            {
                entity = await RequestCreateContact(email);
                if (entity is null)
                {
                    ClearUsStateAddHold();
                    return;
                }
            }
            else
            {
                // Without the host hook a new contact can't be given a state, so the add is held
                // with no contact id.
                if (_session.RequiresUsState)
                {
                    // Without a host hook the US state can't be captured; hold the add.
                    SetUsStateHold(null);
                    RefreshRecipientsUi();
                    return;
                }

                // A null result here is shown as a retry message, without logging.
                entity = await _contacts.GetOrCreateFromEmailAsync(email);
                if (entity is null)
                {
                    RemoteSearchError = "Couldn't add that email. Try again when online.";
                    HasRemoteSearchError = true;
                    return;
                }
            }

            // Unlike the search-result paths, this one does not open the edit hook. It sets the
            // hold with the new contact's id and stops.
            if (NeedsUsState(entity.Country, entity.AdministrativeArea))
            {
                SetUsStateHold(entity.Id);
                RefreshRecipientsUi();
                return;
            }

            var added = await PrepareRecipientAsync(ToRecipient(entity));
            _session.AddRecipient(added);
            ClearUsStateAddHold();
            ClearSearchAfterAdd();
            RefreshRecipientsUi();
            await RefreshUsStateGateAsync();
        }
        finally
        {
            IsAddingTypedEmail = false;
        }
    }

    /// <summary>
    /// Sets the verifying flag and refreshes the UI so that BuildFooter hides deliverability
    /// messages while the helper runs. The flag is cleared afterwards, but the UI is not refreshed
    /// here; callers refresh after adding.
    /// </summary>
    private async Task<SendEmailComposeRecipient> PrepareRecipientAsync(
        SendEmailComposeRecipient candidate,
        CancellationToken ct = default)
    {
        IsVerifyingRecipient = true;
        RefreshRecipientsUi();
        try
        {
            return await RecipientPrepare.PrepareForAddAsync(_session, candidate, ct);
        }
        finally
        {
            IsVerifyingRecipient = false;
        }
    }

    /// <summary>
    /// Built on first use. The connectivity lambda is read on every call, so the helper sees the
    /// current online state.
    /// </summary>
    private SendEmailComposeRecipientPrepare RecipientPrepare =>
        _recipientPrepare ??= SendEmailComposeRecipientPrepare.FromApi(_api, () => _connectivity.IsConnected);

    /// <summary>
    /// Keeps _localById and SearchResults in step, holding one entry per returned row.
    /// </summary>
    private void ReplaceLocalResults(IReadOnlyList<UserContactEntity> rows)
    {
        _localById.Clear();
        SearchResults.Clear();
        foreach (var entity in rows)
        {
            _localById[entity.Id] = entity;
            SearchResults.Add(UserContactDisplayData.FromEntity(entity));
        }
    }

    private void ClearLocalResults()
    {
        _localById.Clear();
        SearchResults.Clear();
    }

    /// <summary>
    /// Setting SearchText to empty also fires OnSearchTextChanged, which schedules over any pending
    /// debounced search and clears the panels again.
    /// </summary>
    private void ClearSearchAfterAdd()
    {
        SearchText = string.Empty;
        ClearLocalResults();
        ClearRemoteState();
        HasSearched = false;
        NotifySearchPanels();
    }

    /// <summary>
    /// Used when the query is too short. It leaves SearchText alone, so it doesn't fire another
    /// search.
    /// </summary>
    private void ClearSearchPresentationState()
    {
        ClearLocalResults();
        ClearRemoteState();
        HasSearched = false;
        NotifySearchPanels();
    }

    private void ClearRemoteState()
    {
        RemoteSearchResults.Clear();
        _remoteById.Clear();
        RemoteSearchError = null;
        HasRemoteSearchError = false;
        // The add-typed-email offer is hidden along with the server state. NotifySearchPanels
        // recomputes it later.
        ShowAddTypedEmail = false;
        AddTypedEmailLabel = string.Empty;
    }

    [RelayCommand]
    private void RemoveRecipient(SendEmailComposeRecipient? recipient)
    {
        if (recipient is null)
            return;
        _session.RemoveRecipient(recipient.Id);
        RefreshRecipientsUi();
        _ = RefreshUsStateGateAsync();
        // A removed recipient is no longer excluded, so a non-empty query is re-run to let that
        // contact reappear in the results.
        if (!string.IsNullOrWhiteSpace(SearchText))
            _ = DebouncedSearchAsync(SearchText);
    }

    [RelayCommand]
    private void ClearAttachedList()
    {
        _session.ClearAttachedList();
        RefreshRecipientsUi();
        _ = RefreshUsStateGateAsync();
    }

    /// <summary>
    /// Removing one of several lists changes the merged audience, so the preview is refreshed along
    /// with the gate.
    /// </summary>
    [RelayCommand]
    private void RemoveAttachedList(SendEmailComposeAttachedList? list)
    {
        if (list is null)
            return;
        _session.RemoveAttachedList(list.Id);
        RefreshRecipientsUi();
        _ = RefreshUsStateGateAsync();
        _ = RefreshListMergePreviewAsync();
    }

    /// <summary>
    /// True only when there are To recipients and no list is attached yet.
    /// </summary>
    public bool WouldClearChipsForListAttach =>
        _session.Recipients.Count > 0 && _session.AttachedLists.Count == 0;

    public void RequestAttachList(EmailListEntity list)
    {
        ArgumentNullException.ThrowIfNull(list);
        RequestAttachLists([list]);
    }

    /// <summary>
    /// An empty selection detaches all lists. Otherwise the lists replace the attachment and the
    /// search is reset, because the search panels are hidden in list mode.
    /// </summary>
    public void RequestAttachLists(IReadOnlyList<EmailListEntity> lists)
    {
        ArgumentNullException.ThrowIfNull(lists);
        if (lists.Count == 0)
        {
            _session.ClearAttachedList();
            RefreshRecipientsUi();
            _ = RefreshUsStateGateAsync();
            return;
        }

        _session.SetAttachedLists(lists.Select(SendEmailComposeAttachedList.FromEntity));
        SearchText = string.Empty;
        ClearLocalResults();
        ClearRemoteState();
        HasSearched = false;
        NotifySearchPanels();
        RefreshRecipientsUi();
        _ = RefreshUsStateGateAsync();
        _ = RefreshListMergePreviewAsync();
    }

    /// <summary>
    /// Refreshes the attached-list merge preview and updates the recipients UI when it changes.
    /// </summary>
    public Task RefreshListMergePreviewAsync(CancellationToken ct = default) =>
        RefreshListMergePreviewCoreAsync(ct);

    /// <summary>
    /// Cancellation is swallowed, and other exceptions propagate to the caller. The UI is rebuilt
    /// only when the session reports that the preview changed.
    /// </summary>
    private async Task RefreshListMergePreviewCoreAsync(CancellationToken ct)
    {
        bool changed;
        try
        {
            var refreshTask = _session.RefreshListMergePreviewAsync(
                _api, _connectivity.IsConnected, _logger, ct);
            changed = await refreshTask;
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (changed)
            RefreshRecipientsUi();
    }

    /// <summary>Called when the host adds contacts returned from the embedded contact-create page.</summary>
    internal void RememberLocalContact(UserContactEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        _localById[entity.Id] = entity;
    }

    /// <summary>
    /// Always false when the session does not require a US state. With the requirement on, it is
    /// true whenever UserContactUsState.IsSatisfied rejects the country and state pair.
    /// </summary>
    private bool NeedsUsState(string? country, string? state) =>
        _session.RequiresUsState && !UserContactUsState.IsSatisfied(country, state);

    /// <summary>
    /// A null contact id marks a hold for a contact that does not exist yet, as on the typed-email
    /// path with no create hook.
    /// </summary>
    private void SetUsStateHold(int? contactId)
    {
        ContactPendingUsStateEdit = contactId;
        UsStateAddNotice = "Enter a US state before adding this contact.";
    }

    private void ClearUsStateAddHold()
    {
        ContactPendingUsStateEdit = null;
        UsStateAddNotice = null;
    }

    /// <summary>
    /// Makes a single edit attempt through the host hook. It returns the saved entity when the
    /// state is now satisfied, and null otherwise. With no hook, the hold stays in place and the
    /// add stops.
    /// </summary>
    private async Task<UserContactEntity?> EditUntilUsStateSatisfiedAsync(UserContactEntity entity)
    {
        // The hold is set before the edit opens, so the footer shows the notice while the host
        // page is up.
        SetUsStateHold(entity.Id);
        RefreshRecipientsUi();

        if (RequestEditContact is null)
            return null;

        var saved = await RequestEditContact(entity);
        if (saved is null)
        {
            // User cancelled Edit: do not dead-end — they may add a different contact.
            ClearUsStateAddHold();
            RefreshRecipientsUi();
            return null;
        }

        // A saved contact that still lacks a state keeps the hold, now pointing at the saved id.
        if (NeedsUsState(saved.Country, saved.AdministrativeArea))
        {
            SetUsStateHold(saved.Id);
            RefreshRecipientsUi();
            return null;
        }

        ClearUsStateAddHold();
        // Caches the edited entity so a later add uses the updated row.
        _localById[saved.Id] = saved;
        return saved;
    }

    // Bumped per evaluation so a stale gate result never overwrites a newer one.
    private int _usStateGateGeneration;

    private async Task RefreshUsStateGateAsync(CancellationToken cancellationToken = default)
    {
        if (_contacts is null)
            return;

        // Incremented before the await. For example, if call A gets 1 and call B gets 2, and A
        // finishes after B, then 1 differs from 2 and A's result is dropped.
        var generation = ++_usStateGateGeneration;
        IReadOnlyList<string> blocked;
        try
        {
            blocked = await SendEmailUsStateGate.EvaluateAsync(_session, _contacts, _logger, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // A cancelled evaluation leaves the draft's blocked list unchanged.
            return;
        }

        if (generation != _usStateGateGeneration)
            return;

        _session.Draft.SetUsStateBlockedEmails(blocked);
        RefreshRecipientsUi();
    }

    /// <summary>Tests bind a pre-populated compose session onto this recipients surface.</summary>
    public void BindSessionForTests(SendEmailComposeSession session)
    {
        ArgumentNullException.ThrowIfNull(session);
        _session = session;
        RefreshRecipientsUi();
    }

    [RelayCommand]
    private void ClearAllRecipients()
    {
        _session.ClearRecipients();
        RefreshRecipientsUi();
        _ = RefreshUsStateGateAsync();
    }

    /// <summary>
    /// Rebuilds both collections from the session on every call, rather than patching them. The
    /// session is the only source, so every flag below derives from it and from the current search
    /// state.
    /// </summary>
    public void RefreshRecipientsUi()
    {
        Recipients.Clear();
        foreach (var recipient in _session.Recipients)
            Recipients.Add(recipient);

        AttachedLists.Clear();
        foreach (var list in _session.AttachedLists)
            AttachedLists.Add(list);

        // List mode is on whenever at least one list is attached. It hides chips, the empty hint,
        // Send to List and every search panel.
        IsListMode = _session.AttachedLists.Count > 0;
        ListChipLabel = SendEmailComposeToSummary.ForListChip(_session.AttachedList);
        ShowChips = !IsListMode && Recipients.Count > 0;
        ShowEmptyToHint = !IsListMode && Recipients.Count == 0;
        EmptyToHint = CanCreateContacts
            ? "Recipients you add appear here. Search your contacts below, or type a full email address to create a new contact."
            : "Recipients you add appear here. Search your contacts below to add them.";
        ShowSendToList = !IsListMode;
        ShowChangeLists = IsListMode;
        ShowRemoveList = IsListMode;
        RemoveListButtonText = _session.AttachedLists.Count > 1 ? "Remove Lists" : "Remove List";
        // Remove All appears only with two or more individual recipients. For a single one, its
        // chip's own remove is enough.
        ShowRemoveAll = !IsListMode && Recipients.Count > 1;

        if (IsListMode)
        {
            // The list footer gets the preview's unique count, which is null when there is no
            // preview, along with the preview's failed flag.
            RecipientStatusText = SendEmailListAudienceSummary.RecipientsFooter(
                _session.AttachedLists,
                _session.ListMergePreview?.UniqueCount,
                _session.IsListMergePreviewFailed);
        }
        else if (Recipients.Count > 0)
        {
            RecipientStatusText = Recipients.Count == 1
                ? "1 recipient · you can add more"
                : $"{Recipients.Count} recipients · you can add more";
        }
        else
        {
            RecipientStatusText = null;
        }

        HasRecipientStatus = !string.IsNullOrEmpty(RecipientStatusText);

        FooterMessage = BuildFooter();
        HasFooterMessage = !string.IsNullOrEmpty(FooterMessage);
        // The footer counts as blocking for a US-state block, a pending add hold, or any
        // will-bounce or prior-bounce recipient while verification is available.
        IsHardBlockFooter = _session.UsStateBlockMessage is not null
            || !string.IsNullOrEmpty(UsStateAddNotice)
            || (_session.IsEmailVerificationAvailable
                && (_session.WillBounceBlockedRecipients.Count > 0
                    || _session.PriorBounceBlockedRecipients.Count > 0));
        NotifySearchPanels();
    }

    /// <summary>
    /// Picks one footer message by priority: the session's US-state block, then the add hold, then
    /// missing names, then deliverability. It returns null when none applies.
    /// </summary>
    private string? BuildFooter()
    {
        if (_session.UsStateBlockMessage is not null)
            return _session.UsStateBlockMessage;

        if (!string.IsNullOrEmpty(UsStateAddNotice))
            return UsStateAddNotice;

        if (_session.RecipientsMissingNames.Count > 0)
        {
            var missing = string.Join(", ", _session.RecipientsMissingNames.Select(r => r.Email));
            // When the joined emails are blank, for example a single recipient with no address,
            // the generic prompt is used instead.
            return string.IsNullOrWhiteSpace(missing)
                ? "Enter a name for each recipient."
                : "Enter a name for: " + missing;
        }

        if (_session.IsEmailVerificationAvailable)
        {
            // Deliverability results are hidden while any verification runs, so partial results
            // aren't shown.
            if (IsVerifyingRecipient || _session.IsVerifyingRecipients)
                return null;

            return SendEmailComposeDeliverabilityNotice.BuildFooterMessage(
                isVerifying: false,
                willBounce: _session.WillBounceBlockedRecipients,
                priorBounce: _session.PriorBounceBlockedRecipients,
                caution: _session.CautionDeliverabilityRecipients);
        }

        // Without verification, the footer falls back to each recipient's stored deliverability
        // and lists the blocked addresses that are not blank.
        var blockedEmails = Recipients
            .Where(r => SendEmailComposeRecipientVerification.IsBlockedForSend(r.Deliverability))
            .Select(r => r.Email)
            .Where(e => !string.IsNullOrWhiteSpace(e))
            .ToList();
        if (blockedEmails.Count > 0)
            return "These addresses can't receive mail: " + string.Join(", ", blockedEmails);

        return null;
    }

    /// <summary>
    /// Recomputes every search panel flag from the current results, the query and the in-flight
    /// flags. It is called before, during and after both searches so the spinners and panels stay
    /// current.
    /// </summary>
    private void NotifySearchPanels()
    {
        ShowSearchResults = !IsListMode && SearchResults.Count > 0;
        ShowRemoteResults = !IsListMode && RemoteSearchResults.Count > 0;
        var query = SearchText.Trim();
        var looksLikeEmail = ValidationHelper.IsValidEmail(query);
        // Looks for an exact match in the local and the remote results alike.
        var hasExactMatch = SendEmailComposeRecipientSearch.HasExactEmailMatch(
            query, SearchResults, RemoteSearchResults);
        // Don't show "not found" while either search is still in-flight.
        ShowAddTypedEmail = !IsListMode
            && SendEmailComposeRecipientSearch.ShouldOfferAddEmailNotFound(
                looksLikeEmail, HasSearched, IsSearching, IsSearchingRemote, hasExactMatch);
        if (ShowAddTypedEmail)
        {
            AddTypedEmailLabel = CanCreateContacts
                ? query + " not found — add as a new contact"
                : CrmDeniedMessage;
        }
        else
            AddTypedEmailLabel = string.Empty;
        // For example, "ab" with no matches shows No Results once both searches finish. A single
        // character "a" never does, and neither does an email query that gets the add offer
        // instead.
        ShowNoResults = !IsListMode
            && HasSearched
            && !IsSearching
            && !IsSearchingRemote
            && SearchResults.Count == 0
            && RemoteSearchResults.Count == 0
            && !ShowAddTypedEmail
            && query.Length >= MinimumLocalSearchLength;
    }

    /// <summary>
    /// Compares the lists element by element and in order, so the same lists in a different order
    /// count as changed.
    /// </summary>
    private static bool SameListMetadata(
        IReadOnlyList<SendEmailComposeAttachedList> a,
        IReadOnlyList<SendEmailComposeAttachedList> b)
    {
        if (a.Count != b.Count)
            return false;
        for (var i = 0; i < a.Count; i++)
        {
            if (!a[i].Equals(b[i]))
                return false;
        }

        return true;
    }

    private static SendEmailComposeRecipient ToRecipient(UserContactEntity entity) =>
        SendEmailComposeRecipientPrepare.FromContact(entity);

    /// <summary>
    /// A missing name becomes an empty string and a missing status becomes "Active". The display
    /// name is built from the name and the email.
    /// </summary>
    private static UserContactDisplayData FromResponse(UserContactResponse r) => new()
    {
        Id = r.Id,
        Name = r.Name ?? string.Empty,
        Email = r.Email,
        Status = r.Status ?? "Active",
        DisplayName = ContactDisplayFormatting.DisplayName(r.Name, r.Email),
        CompanyName = r.CompanyName
    };
}
