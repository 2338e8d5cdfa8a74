/*
 * Runs a debounced, cancellable search over presentations, contacts, attendees and customers, and
 * fills UI-bound collections through the WPF dispatcher. Every query change, filter toggle or
 * expand/collapse starts a new generation. That cancels the previous token source and bumps a
 * counter, and every queued UI update checks the counter so results from a superseded search are
 * dropped. Filter switches are persisted to settings and restored in the constructor, and recent
 * queries are stored as a JSON list. After a search it records an analytics event and keeps its
 * context so a later open can be linked back to that search.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Serialization;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels
{
    public sealed partial class SearchViewModel : BaseViewModel
    {
        private readonly SearchService _searchService;
        private readonly SearchAnalyticsService _searchAnalytics;
        private readonly ILogger<SearchViewModel> _logger;
        /// <summary>
        /// Background work never touches the observable collections directly; every UI-visible
        /// change is queued through this dispatcher.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _dispatcher;
        private readonly ISettingsService _settings;
        private readonly ITransientSuccessFeedback _successFeedback;
        /// <summary>
        /// Replaced by BeginSearchGeneration; its token cancels both the debounce delay and the
        /// service call of the search it belongs to.
        /// </summary>
        private CancellationTokenSource? _searchCts;
        /// <summary>
        /// Bumped once per search; a result or UI update applies only while its captured value
        /// still equals this counter.
        /// </summary>
        private int _searchGeneration;
        /// <summary>
        /// PersistFilters returns early while this is true, so restoring filters in
        /// LoadPersistedFilters does not write them straight back.
        /// </summary>
        private bool _loadingFilters;

        /// <summary>
        /// Per-category row limits: 5 normally, 50 once that section is expanded; queries shorter
        /// than 2 characters clear results instead of searching.
        /// </summary>
        private const int DefaultLimit = 5;
        private const int ExpandedLimit = 50;
        private const int MinimumQueryLength = 2;

        private const string RecentSearchesKey = "RecentSearches";
        private const int MaxRecentSearches = 5;

        /// <summary>
        /// Settings keys for the four filter switches; a missing key reads as true.
        /// </summary>
        private const string PrefFilterPresentations = "pref_mega_search_filter_presentations";
        private const string PrefFilterContacts = "pref_mega_search_filter_contacts";
        private const string PrefFilterAttendees = "pref_mega_search_filter_attendees";
        private const string PrefFilterCustomers = "pref_mega_search_filter_customers";

        /// <summary>
        /// Context of the last recorded analytics event, read by RecordOpenFromSearch and reset
        /// whenever no event is recorded for a search.
        /// </summary>
        private string? _activeSearchEventUuid;
        private string? _activeSearchQuery;
        private List<int> _activeResultPresentationIds = new();

        /// <summary>
        /// A missing or empty stored value leaves the list untouched. Because deserialization runs
        /// before Clear, malformed JSON is only logged and the current list survives. A stored JSON
        /// null yields an empty list and clears it.
        /// </summary>
        public void LoadRecentSearches()
        {
            try
            {
                var json = _settings.GetValue<string>(RecentSearchesKey, null);
                if (string.IsNullOrEmpty(json))
                    return;

                var searches = JsonSerializer.Deserialize(json, ZaltaNixJsonContext.Default.ListString) ?? new List<string>();
                RecentSearches.Clear();
                foreach (var s in searches)
                    RecentSearches.Add(s);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to load recent searches");
            }
        }

        /// <summary>
        /// Moves the query to the front, removing an exact-match earlier entry so it is not
        /// duplicated, then keeps the first five. Example: [a,b,c,d,e] plus "c" gives [c,a,b,d,e],
        /// and "f" then gives [f,c,a,b,d]. Matching is exact, so "foo" and "foo " are separate
        /// entries.
        /// </summary>
        private void SaveRecentSearch(string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return;

            var list = RecentSearches.ToList();
            list.Remove(query);
            list.Insert(0, query);
            if (list.Count > MaxRecentSearches)
                list = list.Take(MaxRecentSearches).ToList();

            RecentSearches.Clear();
            foreach (var s in list)
                RecentSearches.Add(s);

            // The save task is discarded, so the list in memory is updated even if the write has
            // not finished.
            _ = _settings.SetValueAsync(RecentSearchesKey, JsonSerializer.Serialize(list, ZaltaNixJsonContext.Default.ListString));
        }

        public void ClearRecentSearches()
        {
            RecentSearches.Clear();
            _ = _settings.RemoveAsync(RecentSearchesKey);
        }

        [ObservableProperty] private ObservableCollection<string> _recentSearches = new();
        [ObservableProperty] private string _query = string.Empty;
        [ObservableProperty] private bool _isSearching;
        [ObservableProperty] private bool _showNoResults;
        /// <summary>
        /// Starts true so the prompt shows before any query is typed.
        /// </summary>
        [ObservableProperty] private bool _showEmptyPrompt = true;

        [ObservableProperty] private bool _filterPresentations = true;
        [ObservableProperty] private bool _filterContacts = true;
        [ObservableProperty] private bool _filterAttendees = true;
        [ObservableProperty] private bool _filterCustomers = true;

        [ObservableProperty] private ObservableCollection<SearchResultItem> _presentations = new();
        [ObservableProperty] private int _presentationTotal;
        [ObservableProperty] private bool _presentationsExpanded;

        [ObservableProperty] private ObservableCollection<SearchResultItem> _contacts = new();
        [ObservableProperty] private int _contactTotal;
        [ObservableProperty] private bool _contactsExpanded;

        [ObservableProperty] private ObservableCollection<SearchResultItem> _attendees = new();
        [ObservableProperty] private int _attendeeTotal;
        [ObservableProperty] private bool _attendeesExpanded;

        [ObservableProperty] private ObservableCollection<SearchResultItem> _customers = new();
        [ObservableProperty] private int _customerTotal;
        [ObservableProperty] private bool _customersExpanded;

        /// <summary>
        /// A section shows when its filter is on and it has items or a search is running, so
        /// headers stay visible while loading; attendee and customer sections also need their
        /// feature enabled in settings.
        /// </summary>
        public bool ShowPresentationSection =>
            FilterPresentations && (Presentations.Count > 0 || IsSearching);

        public bool ShowContactSection =>
            FilterContacts && (Contacts.Count > 0 || IsSearching);

        public bool ShowAttendeeSection =>
            ShowAttendeesFilter && FilterAttendees && (Attendees.Count > 0 || IsSearching);

        public bool ShowCustomerSection =>
            ShowCustomersFilter && FilterCustomers && (Customers.Count > 0 || IsSearching);

        /// <summary>
        /// Only filters that are available count, so a feature disabled in settings does not make
        /// the filters look active.
        /// </summary>
        public bool HasActiveFilters =>
            !FilterPresentations
            || !FilterContacts
            || (ShowAttendeesFilter && !FilterAttendees)
            || (ShowCustomersFilter && !FilterCustomers);

        /// <summary>
        /// Requires at least one non-empty list as well as no search and no prompt.
        /// </summary>
        public bool ShowResultsScroll =>
            !IsSearching
            && !ShowEmptyPrompt
            && (Presentations.Count > 0 || Contacts.Count > 0 || Attendees.Count > 0 || Customers.Count > 0);

        public bool ShowAttendeesFilter => _settings.CanAttendEvents;
        public bool ShowCustomersFilter => _settings.CrmEnabled;

        /// <summary>
        /// Compares the server total with the rows shown; total 12 with 5 rows gives true, and the
        /// label reads "Show all 12".
        /// </summary>
        public bool PresentationsHasMore => PresentationTotal > Presentations.Count;
        public bool ContactsHasMore => ContactTotal > Contacts.Count;
        public bool AttendeesHasMore => AttendeeTotal > Attendees.Count;
        public bool CustomersHasMore => CustomerTotal > Customers.Count;

        public string PresentationsExpandLabel => $"Show all {PresentationTotal}";
        public string ContactsExpandLabel => $"Show all {ContactTotal}";
        public string AttendeesExpandLabel => $"Show all {AttendeeTotal}";
        public string CustomersExpandLabel => $"Show all {CustomerTotal}";

        public bool CanSendEmails => ShellNavigationAccess.CanSendEmail(_settings);

        public SearchViewModel(
            SearchService searchService,
            SearchAnalyticsService searchAnalytics,
            ILogger<SearchViewModel> logger,
            System.Windows.Threading.Dispatcher dispatcher,
            ISettingsService settings,
            ITransientSuccessFeedback successFeedback)
        {
            _searchService = searchService;
            _searchAnalytics = searchAnalytics;
            _logger = logger;
            _dispatcher = dispatcher;
            _successFeedback = successFeedback;
            _settings = settings;
            Title = "Search";

            // Runs last, after _settings is assigned, because both the stored values and the
            // feature availability come from it.
            LoadPersistedFilters();
        }

        /// <summary>
        /// Reads each switch with default true, then forces attendee and customer filters off when
        /// their feature is unavailable, so a stored true for a disabled feature never takes
        /// effect.
        /// </summary>
        private void LoadPersistedFilters()
        {
            _loadingFilters = true;
            try
            {
                FilterPresentations = _settings.GetValue(PrefFilterPresentations, true);
                FilterContacts = _settings.GetValue(PrefFilterContacts, true);
                FilterAttendees = _settings.GetValue(PrefFilterAttendees, true);
                FilterCustomers = _settings.GetValue(PrefFilterCustomers, true);

                if (!ShowAttendeesFilter)
                    FilterAttendees = false;
                if (!ShowCustomersFilter)
                    FilterCustomers = false;
            }
            finally
            {
                _loadingFilters = false;
            }
        }

        /// <summary>
        /// All four values are written on every change, each as an unawaited task.
        /// </summary>
        private void PersistFilters()
        {
            if (_loadingFilters)
                return;

            _ = _settings.SetValueAsync(PrefFilterPresentations, FilterPresentations);
            _ = _settings.SetValueAsync(PrefFilterContacts, FilterContacts);
            _ = _settings.SetValueAsync(PrefFilterAttendees, FilterAttendees);
            _ = _settings.SetValueAsync(PrefFilterCustomers, FilterCustomers);
        }

        /// <summary>
        /// Cancels before disposing so in-flight work observes cancellation, then creates the token
        /// source that callers read right after this returns.
        /// </summary>
        private int BeginSearchGeneration()
        {
            _searchCts?.Cancel();
            _searchCts?.Dispose();
            _searchCts = new CancellationTokenSource();
            return Interlocked.Increment(ref _searchGeneration);
        }

        /// <summary>
        /// Volatile read because this is checked from thread-pool continuations as well as
        /// dispatcher callbacks.
        /// </summary>
        private bool IsCurrentGeneration(int generation) =>
            generation == Volatile.Read(ref _searchGeneration);

        /// <summary>
        /// Length counts untrimmed characters, so "a" clears results while " a" passes this check
        /// and goes to the service with the same minimum length.
        /// </summary>
        private async Task ExecuteSearchAsync(string query, CancellationToken ct, int generation)
        {
            if (string.IsNullOrWhiteSpace(query) || query.Length < MinimumQueryLength)
            {
                // Checked before clearing the analytics context so a stale call cannot wipe the
                // context of a newer search.
                if (!IsCurrentGeneration(generation))
                    return;

                ClearActiveSearchContext();
                // Rechecked inside the callback because a newer search may start before the
                // dispatcher runs it.
                _dispatcher.BeginInvoke(() =>
                {
                    if (!IsCurrentGeneration(generation))
                        return;
                    Presentations.Clear();
                    Contacts.Clear();
                    Attendees.Clear();
                    Customers.Clear();
                    PresentationTotal = ContactTotal = AttendeeTotal = CustomerTotal = 0;
                    ShowEmptyPrompt = true;
                    ShowNoResults = false;
                    IsSearching = false;
                    OnPropertyChanged(nameof(ShowResultsScroll));
                });
                return;
            }

            // Queued and not awaited, so the service call below proceeds while the loading state
            // is applied; SaveRecentSearch runs here because it mutates an observable collection.
            _dispatcher.BeginInvoke(() =>
            {
                if (!IsCurrentGeneration(generation))
                    return;
                ShowEmptyPrompt = false;
                ShowNoResults = false;
                IsSearching = true;
                SaveRecentSearch(query);
            });

            try
            {
                // Expand flags are read once, when the search starts; a section's expand state
                // picks 50 or 5 rows.
                var presLimit = PresentationsExpanded ? ExpandedLimit : DefaultLimit;
                var contLimit = ContactsExpanded ? ExpandedLimit : DefaultLimit;
                var attLimit = AttendeesExpanded ? ExpandedLimit : DefaultLimit;
                var cusLimit = CustomersExpanded ? ExpandedLimit : DefaultLimit;

                // Disabled or unavailable categories are requested with a take of 0.
                var takePres = FilterPresentations ? presLimit : 0;
                var takeCont = FilterContacts ? contLimit : 0;
                var takeAtt = ShowAttendeesFilter && FilterAttendees ? attLimit : 0;
                var takeCrm = ShowCustomersFilter && FilterCustomers ? cusLimit : 0;

                var results = await _searchService.SearchAsync(
                    query,
                    takePres,
                    takeCont,
                    takeAtt,
                    takeCrm,
                    ct,
                    MinimumQueryLength);

                // Stale or cancelled results are dropped before analytics is recorded.
                if (!IsCurrentGeneration(generation) || ct.IsCancellationRequested)
                    return;

                // Runs before results are shown; an exception from it goes to the general catch
                // below and the results are not displayed. ConfigureAwait(false) leaves the
                // continuation off the UI context, hence the dispatcher call that follows.
                await RecordSearchEventIfNeededAsync(query.Trim(), results, presLimit).ConfigureAwait(false);

                // Each list is replaced wholesale together with its total, then the computed
                // properties are notified because they raise no change events of their own.
                _dispatcher.BeginInvoke(() =>
                {
                    if (!IsCurrentGeneration(generation))
                        return;

                    Presentations.Clear();
                    foreach (var p in results.Presentations)
                        Presentations.Add(p);
                    PresentationTotal = results.PresentationTotal;

                    Contacts.Clear();
                    foreach (var c in results.Contacts)
                        Contacts.Add(c);
                    ContactTotal = results.ContactTotal;

                    Attendees.Clear();
                    foreach (var a in results.Attendees)
                        Attendees.Add(a);
                    AttendeeTotal = results.AttendeeTotal;

                    Customers.Clear();
                    foreach (var c in results.Customers)
                        Customers.Add(c);
                    CustomerTotal = results.CustomerTotal;

                    IsSearching = false;
                    ShowNoResults = !results.HasAnyResults;
                    NotifyListDerivedState();
                });
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Only failures of the current search are surfaced; cancellations are swallowed by
                // the catch above.
                if (IsCurrentGeneration(generation))
                    _dispatcher.BeginInvoke(() =>
                    {
                        IsSearching = false;
                        ShowNoResults = false;
                        TrySetNetworkError(ex, _logger, "Search failed.", "Search error");
                    });
            }
        }

        /// <summary>
        /// When ShouldRecordLocalSearchEvent rejects the trimmed query or the presentation filter,
        /// the context is cleared and no event is written.
        /// </summary>
        private async Task RecordSearchEventIfNeededAsync(string trimmedQuery, SearchResults results, int pageLimit)
        {
            if (!PresentationSearchAnalytics.ShouldRecordLocalSearchEvent(trimmedQuery, MinimumQueryLength, FilterPresentations))
            {
                ClearActiveSearchContext();
                return;
            }

            // Non-numeric ids are skipped: ids "12", "x", "7" give [12, 7].
            var resultIds = results.Presentations
                .Select(p => int.TryParse(p.Id, out var id) ? id : (int?)null)
                .Where(id => id.HasValue)
                .Select(id => id!.Value)
                .ToList();

            var analyticsEvent = PresentationSearchAnalytics.MakeLocalSearchEvent(
                trimmedQuery,
                results.PresentationTotal,
                resultIds,
                pageLimit);

            // Context is stored before the insert is awaited, so an open right after the search
            // links to this event even while the insert is pending.
            _activeSearchEventUuid = analyticsEvent.Uuid;
            _activeSearchQuery = trimmedQuery;
            _activeResultPresentationIds = resultIds;

            await _searchAnalytics.InsertEventAsync(analyticsEvent).ConfigureAwait(false);
        }

        /// <summary>
        /// Assigns a new list instead of clearing, so a list already handed to an open-from-search
        /// context is not emptied.
        /// </summary>
        private void ClearActiveSearchContext()
        {
            _activeSearchEventUuid = null;
            _activeSearchQuery = null;
            _activeResultPresentationIds = new List<int>();
        }

        /// <summary>
        /// Uses the last recorded search; with none, the query falls back to the current text. The
        /// recording task is not awaited.
        /// </summary>
        public void RecordOpenFromSearch(int presentationId)
        {
            var context = new PresentationSearchAnalytics.OpenFromSearchContext
            {
                HasSearchQuery = PresentationSearchAnalytics.HasActiveSearchQuery(Query, _activeSearchQuery),
                SearchEventUuid = _activeSearchEventUuid,
                PresentationId = presentationId,
                Query = _activeSearchQuery ?? Query,
                ResultIds = _activeResultPresentationIds,
            };
            _ = _searchAnalytics.RecordOpenFromSearchIfNeededAsync(context);
        }

        /// <summary>
        /// The mutation runs first so ExecuteSearchAsync reads the new expand flag; the search
        /// reuses the current Query, and a short query just clears the results.
        /// </summary>
        private async Task ExpandOrCollapseAsync(Action mutate)
        {
            mutate();
            var gen = BeginSearchGeneration();
            await ExecuteSearchAsync(Query, _searchCts!.Token, gen);
        }

        /// <summary>
        /// Each expand or collapse command changes one flag and re-runs the search immediately,
        /// without the typing debounce.
        /// </summary>
        [RelayCommand]
        public Task ExpandPresentationsAsync() => ExpandOrCollapseAsync(() => PresentationsExpanded = true);

        [RelayCommand]
        public Task CollapsePresentationsAsync() => ExpandOrCollapseAsync(() => PresentationsExpanded = false);

        [RelayCommand]
        public Task ExpandContactsAsync() => ExpandOrCollapseAsync(() => ContactsExpanded = true);

        [RelayCommand]
        public Task CollapseContactsAsync() => ExpandOrCollapseAsync(() => ContactsExpanded = false);

        [RelayCommand]
        public Task ExpandAttendeesAsync() => ExpandOrCollapseAsync(() => AttendeesExpanded = true);

        [RelayCommand]
        public Task CollapseAttendeesAsync() => ExpandOrCollapseAsync(() => AttendeesExpanded = false);

        [RelayCommand]
        public Task ExpandCustomersAsync() => ExpandOrCollapseAsync(() => CustomersExpanded = true);

        [RelayCommand]
        public Task CollapseCustomersAsync() => ExpandOrCollapseAsync(() => CustomersExpanded = false);

        [RelayCommand]
        public Task ToggleFilterPresentationsAsync() =>
            ToggleFilterAsync(() => FilterPresentations = !FilterPresentations);

        [RelayCommand]
        public Task ToggleFilterContactsAsync() =>
            ToggleFilterAsync(() => FilterContacts = !FilterContacts);

        /// <summary>
        /// When the feature is unavailable the flag is left alone, but the filters are still
        /// persisted, notified and re-searched.
        /// </summary>
        [RelayCommand]
        public Task ToggleFilterAttendeesAsync() =>
            ToggleFilterAsync(() =>
            {
                if (ShowAttendeesFilter)
                    FilterAttendees = !FilterAttendees;
            });

        [RelayCommand]
        public Task ToggleFilterCustomersAsync() =>
            ToggleFilterAsync(() =>
            {
                if (ShowCustomersFilter)
                    FilterCustomers = !FilterCustomers;
            });

        /// <summary>
        /// Resets every filter to on, with attendees and customers on only where their feature is
        /// available.
        /// </summary>
        [RelayCommand]
        public Task ClearFiltersAsync() =>
            ToggleFilterAsync(() =>
            {
                FilterPresentations = true;
                FilterContacts = true;
                FilterAttendees = ShowAttendeesFilter;
                FilterCustomers = ShowCustomersFilter;
            });

        /// <summary>
        /// Persists and refreshes visibility first so the UI reacts even when no search follows; a
        /// query under the minimum returns a completed task and leaves the current results as they
        /// are.
        /// </summary>
        private Task ToggleFilterAsync(Action mutate)
        {
            mutate();
            PersistFilters();
            NotifySectionVisibility();

            if (string.IsNullOrWhiteSpace(Query) || Query.Length < MinimumQueryLength)
                return Task.CompletedTask;

            var gen = BeginSearchGeneration();
            return ExecuteSearchAsync(Query, _searchCts!.Token, gen);
        }

        /// <summary>
        /// Raised by hand because these are computed properties whose inputs change elsewhere.
        /// </summary>
        private void NotifySectionVisibility()
        {
            OnPropertyChanged(nameof(ShowPresentationSection));
            OnPropertyChanged(nameof(ShowContactSection));
            OnPropertyChanged(nameof(ShowAttendeeSection));
            OnPropertyChanged(nameof(ShowCustomerSection));
            OnPropertyChanged(nameof(ShowAttendeesFilter));
            OnPropertyChanged(nameof(ShowCustomersFilter));
            OnPropertyChanged(nameof(ShowResultsScroll));
            OnPropertyChanged(nameof(HasActiveFilters));
        }

        /// <summary>
        /// Also refreshes section visibility, since those properties depend on the list counts as
        /// well.
        /// </summary>
        private void NotifyListDerivedState()
        {
            OnPropertyChanged(nameof(PresentationsHasMore));
            OnPropertyChanged(nameof(ContactsHasMore));
            OnPropertyChanged(nameof(AttendeesHasMore));
            OnPropertyChanged(nameof(CustomersHasMore));
            OnPropertyChanged(nameof(PresentationsExpandLabel));
            OnPropertyChanged(nameof(ContactsExpandLabel));
            OnPropertyChanged(nameof(AttendeesExpandLabel));
            OnPropertyChanged(nameof(CustomersExpandLabel));
            NotifySectionVisibility();
        }

        /// <summary>
        /// Assigning Query goes through OnQueryChanged and schedules a debounced search; setting
        /// the same value again raises no change, so no search starts.
        /// </summary>
        public void SetInitialQuery(string query)
        {
            Query = query;
        }

        public void ShowSuccess(string message)
        {
            // Any pending error is cleared before the transient success message is shown.
            ClearError();
            _successFeedback.ShowSuccess(message);
        }

        /// <summary>
        /// Every change starts a new generation at once, cancelling the previous delay. Typing
        /// "abc" quickly searches only "abc", 300 ms after the last keystroke. The work runs on the
        /// thread pool, and Task.Run skips it entirely if the token is already cancelled.
        /// </summary>
        partial void OnQueryChanged(string value)
        {
            var gen = BeginSearchGeneration();
            var token = _searchCts!.Token;
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(300, token);
                    // Catches a cancellation that lands right after the delay completes.
                    if (!token.IsCancellationRequested)
                        await ExecuteSearchAsync(value, token, gen);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Exceptions that escape ExecuteSearchAsync are reported only for the current
                    // generation and reset the loading state on the UI thread.
                    if (IsCurrentGeneration(gen))
                        _dispatcher.BeginInvoke(() =>
                        {
                            IsSearching = false;
                            ShowNoResults = false;
                            TrySetNetworkError(ex, _logger, "Search failed.", "Unhandled search error");
                        });
                }
            }, token);
        }

        /// <summary>
        /// ShowResultsScroll depends on IsSearching and ShowEmptyPrompt, so both change hooks
        /// re-raise it.
        /// </summary>
        partial void OnIsSearchingChanged(bool value) =>
            OnPropertyChanged(nameof(ShowResultsScroll));

        partial void OnShowEmptyPromptChanged(bool value) =>
            OnPropertyChanged(nameof(ShowResultsScroll));
    }
}
