/*
 * Loads and shows the attendees of one event, first refreshing them through EventDataService and
 * then reading the local list with the current search text and sort field. InitializeAsync must be
 * called first; it sets Event, starts a form sync that is not awaited when the event has a form,
 * and runs the first load. Results are copied into the Attendees collection on the dispatcher, and
 * ApplyListState then sets the empty and list flags. Several computed visibility properties depend
 * on the selected segment, the loading state and those flags, so every change hook re-raises them
 * through NotifyChrome. The sort field is read from settings at construction and written back on
 * each change.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace ZaltaNix.ViewModels;

public sealed partial class AttendeeListViewModel : BaseViewModel
{
    private const string PrefAttendeeSortField = "pref_attendee_sort_field";
    private readonly EventDataService _dataService;
    private readonly FormDownloader _formDownloader;
    private readonly ISettingsService _settings;
    private readonly ILogger<AttendeeListViewModel> _logger;
    private readonly Dispatcher _dispatcher;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private bool _showList;
    [ObservableProperty] private EventListSegment _selectedSegment;
    [ObservableProperty] private bool _hasFormResponses;
    [ObservableProperty] private int _insightsEpoch;

    public EventEntity Event { get; private set; } = null!;
    public bool IsEventEnded => Event?.IsInPast() == true;
    public bool IsTestEvent => Event?.IsTestEvent == true;
    public bool ShowAttendeeSearch => SelectedSegment == EventListSegment.Attendees;
    public bool ShowAttendeeList => ShowList && SelectedSegment == EventListSegment.Attendees;
    public bool ShowAttendeeEmpty => IsEmpty && SelectedSegment == EventListSegment.Attendees;
    public bool ShowInsights => SelectedSegment == EventListSegment.Insights && !IsLoading;
    public bool ShowResponses => SelectedSegment == EventListSegment.Responses && HasFormResponses && !IsLoading;
    public GridLength ResponsesColumnWidth =>
        HasFormResponses
            ? new GridLength(1, GridUnitType.Star)
            : new GridLength(0);

    /// <summary>
    /// Only "slug" shows as "Name"; any other field, including the default "createdAt", shows as
    /// "Date Added".
    /// </summary>
    public string SortLabel => CurrentSortField == "slug" ? "Name" : "Date Added";

    /// <summary>
    /// The generated setters only raise their own property, so the derived properties are raised
    /// here by hand; without this the bindings to them would keep stale values.
    /// </summary>
    private void NotifyChrome()
    {
        OnPropertyChanged(nameof(ShowAttendeeSearch));
        OnPropertyChanged(nameof(ShowAttendeeList));
        OnPropertyChanged(nameof(ShowAttendeeEmpty));
        OnPropertyChanged(nameof(ShowInsights));
        OnPropertyChanged(nameof(ShowResponses));
        OnPropertyChanged(nameof(ResponsesColumnWidth));
    }

    /// <summary>
    /// With no search text, the shown collection already holds every attendee, so a copy of it is
    /// taken on the dispatcher thread that owns it. Otherwise the shown list is filtered, so the
    /// data service is asked again with an empty search.
    /// </summary>
    public async Task<List<AttendeeEntity>> LoadAllForInsightsAsync()
    {
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            return await _dispatcher.InvokeAsync(() => Attendees.ToList());
        }

        return await _dataService.GetAttendeesAsync(Event.Id, "", CurrentSortField);
    }
    
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private ObservableCollection<AttendeeEntity> _attendees = [];
    [ObservableProperty] private string _currentSortField = "createdAt";

    public AttendeeListViewModel(
        EventDataService dataService,
        FormDownloader formDownloader,
        ISettingsService settings,
        ILogger<AttendeeListViewModel> logger,
        Dispatcher dispatcher)
    {
        _dataService = dataService;
        _formDownloader = formDownloader;
        _settings = settings;
        _logger = logger;
        _dispatcher = dispatcher;
        // Writing the backing field skips the generated setter, so OnCurrentSortFieldChanged does
        // not save the setting or start a load during construction.
        _currentSortField = settings.GetValue(PrefAttendeeSortField, "createdAt") ?? "createdAt";
    }

    public async Task InitializeAsync(EventEntity ev)
    {
        Event = ev;
        Title = ev.Name;
        // A null FormId, or one of zero or less, means the event has no form responses.
        HasFormResponses = ev.FormId is > 0;
        OnPropertyChanged(nameof(IsEventEnded));
        OnPropertyChanged(nameof(IsTestEvent));

        if (HasFormResponses)
            _ = _formDownloader.SyncFormsAsync();

        await LoadAttendeesAsync();
    }

    [RelayCommand]
    public async Task LoadAttendeesAsync()
    {
        // A call made while a load is running, including one started by a sort change, returns at
        // once and does nothing.
        if (Event == null || IsLoading)
            return;
        try
        {
            IsLoading = true;
            ShowList = false;
            IsEmpty = false;
            ClearError();
            // After ConfigureAwait(false) the code may no longer be on the UI thread, which is why
            // the collection is changed inside the dispatcher call below.
            var syncAttempted = await _dataService.SyncAttendeesAsync(Event.Id).ConfigureAwait(false);
            var attendees = await _dataService.GetAttendeesAsync(Event.Id, SearchText, CurrentSortField)
                .ConfigureAwait(false);

            // If the refresh failed and the local cache is empty, surface the error
            // instead of falling through to a misleading "No Attendees" empty state.
            if (!syncAttempted)
                SetError(attendees.Count == 0 ? "Failed to load attendees." : UserFacingNetworkMessage.CouldNotRefresh);

            // IsLoading is cleared before ApplyListState because that method reads it. In the
            // other order, both IsEmpty and ShowList would stay false.
            await _dispatcher.InvokeAsync(() =>
            {
                Attendees.Clear();
                foreach (var a in attendees)
                    Attendees.Add(a);
                IsLoading = false;
                ApplyListState();
            });
        }
        catch (Exception ex)
        {
            // The loading state is still cleared here, so a failed load does not leave the view
            // stuck on its spinner.
            TrySetNetworkError(ex, _logger, "Failed to load attendees.", "Error loading attendees");
            await _dispatcher.InvokeAsync(() =>
            {
                IsLoading = false;
                ApplyListState();
            });
        }
    }

    [RelayCommand]
    public async Task SearchAsync()
    {
        try
        {
            var attendees = await _dataService.GetAttendeesAsync(Event.Id, SearchText, CurrentSortField).ConfigureAwait(false);
            await _dispatcher.InvokeAsync(() =>
            {
                Attendees.Clear();
                foreach (var a in attendees) Attendees.Add(a);
                ApplyListState();
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching attendees");
        }
    }

    public async Task<bool> DeleteAttendeeAsync(AttendeeEntity attendee)
    {
        // The attendee is removed from the shown list only after the service reports success, and
        // the result is returned to the caller.
        var success = await _dataService.DeleteAttendeeAsync(Event.Id, attendee.Id).ConfigureAwait(false);
        if (success)
        {
            await _dispatcher.InvokeAsync(() =>
            {
                Attendees.Remove(attendee);
                ApplyListState();
            });
        }
        else
        {
            SetError("Failed to delete attendee.");
        }
        return success;
    }

    partial void OnCurrentSortFieldChanged(string value)
    {
        OnPropertyChanged(nameof(SortLabel));
        // The setting save and the reload are both started and not awaited.
        _ = _settings.SetValueAsync(PrefAttendeeSortField, value);
        _ = LoadAttendeesAsync();
    }

    partial void OnSelectedSegmentChanged(EventListSegment value) => NotifyChrome();

    partial void OnHasFormResponsesChanged(bool value)
    {
        // When form responses go away while the Responses segment is selected, the view switches
        // back to Attendees so that no segment is left blank.
        if (!value && SelectedSegment == EventListSegment.Responses)
            SelectedSegment = EventListSegment.Attendees;
        NotifyChrome();
    }

    partial void OnIsLoadingChanged(bool value) => NotifyChrome();

    partial void OnIsEmptyChanged(bool value) => NotifyChrome();

    partial void OnShowListChanged(bool value) => NotifyChrome();

    /// <summary>
    /// For example, with 0 attendees and no load running, IsEmpty is true and ShowList is false.
    /// InsightsEpoch goes up on every call, so views that watch it recompute.
    /// </summary>
    private void ApplyListState()
    {
        IsEmpty = Attendees.Count == 0 && !IsLoading;
        ShowList = Attendees.Count > 0 && !IsLoading;
        InsightsEpoch++;
    }
}
