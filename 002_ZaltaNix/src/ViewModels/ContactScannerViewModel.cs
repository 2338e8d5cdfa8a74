/*
 * Loads scanned contacts by syncing through the service, then reading the local cache into
 * _allItems. The bound Items collection is rebuilt on the client whenever the data, the search
 * text or the All/Mine/Others filter changes. Typing goes through a debouncer, while refresh,
 * delete, an explicit search and a filter change cancel any pending debounce and filter at once.
 * ApplyFilter is the single path that sets chip visibility, filters, sorts, patches Items,
 * restores the selection and recomputes the pane flags.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

/// <summary>
/// List-only ViewModel for the Contact Scanner pane.
/// Filtering is client-side over the locally synced history.
/// </summary>
public sealed partial class ContactScannerViewModel : BaseViewModel
{
	/// <summary>
	/// Delay after the last SearchText change before a filter pass runs.
	/// </summary>
	private const int SearchDebounceMs = 200;

	private readonly ContactScannerService _service;
	private readonly ISettingsService _settings;
	private readonly ILogger<ContactScannerViewModel> _logger;

	[ObservableProperty]
	public partial ObservableCollection<ScannedContactListItem> Items { get; set; } = new();

	[ObservableProperty]
	public partial bool IsLoading { get; set; }

	[ObservableProperty]
	public partial bool IsEmpty { get; set; }

	[ObservableProperty]
	public partial bool ShowList { get; set; }

	[ObservableProperty]
	public partial bool ShowNoMatches { get; set; }

	[ObservableProperty]
	public partial bool HasLoadedInitialData { get; set; }

	/// <summary>
	/// True only during the first load, so later refreshes keep the current list visible instead of
	/// a spinner.
	/// </summary>
	public bool ShowInitialLoading => IsLoading && !HasLoadedInitialData;

	[ObservableProperty]
	public partial string SearchText { get; set; } = string.Empty;

	public bool IsSearching => !string.IsNullOrWhiteSpace(SearchText);

	[ObservableProperty]
	public partial ContactScannerListFilter Filter { get; set; }

	public bool IsFilterAll => Filter == ContactScannerListFilter.All;

	public bool IsFilterMine => Filter == ContactScannerListFilter.Mine;

	public bool IsFilterOthers => Filter == ContactScannerListFilter.Others;

	[ObservableProperty]
	public partial bool ShowFilterChips { get; set; }

	/// <summary>
	/// When true, show scanner attribution only under All and Others — never under Mine.
	/// </summary>
	public bool ShowsRowScannerAttribution =>
		ShowFilterChips && Filter != ContactScannerListFilter.Mine;

	/// <summary>
	/// Full unfiltered cache; Items is always derived from it by ApplyFilter.
	/// </summary>
	private List<ScannedContactEntity> _allItems = new();
	private readonly SearchDebouncer _searchDebounce = new();
	/// <summary>
	/// True only while ApplyFilter mutates Items, so selection changes caused by Clear or row
	/// replacement can be told apart from user selection.
	/// </summary>
	public bool SuppressSelectionSync { get; private set; }

	[ObservableProperty]
	public partial ScannedContactListItem? SelectedItem { get; set; }

	public ContactScannerViewModel(
		ContactScannerService service,
		ISettingsService settings,
		ILogger<ContactScannerViewModel> logger)
	{
		_service = service;
		_settings = settings;
		_logger = logger;
		Title = "Contact Scanner";
		// An unparsable saved value keeps the default; a parsed value that differs runs
		// OnFilterChanged, which saves it back and filters the still-empty list.
		if (Enum.TryParse<ContactScannerListFilter>(
				_settings.GetValue("contactScannerScannerFilter", "All"), ignoreCase: true, out var savedFilter))
			Filter = savedFilter;
	}

	public async Task InitializeAsync() => await RefreshAsync();

	[RelayCommand]
	async Task RefreshAsync()
	{
		// Ignores overlapping refreshes.
		if (IsLoading) return;

		try
		{
			IsLoading = true;
			// On first load only, hide both the empty state and the list so the initial spinner
			// shows alone.
			if (!HasLoadedInitialData)
			{
				IsEmpty = false;
				ShowList = false;
			}
			OnPropertyChanged(nameof(ShowInitialLoading));
			ClearError();
			SetBusy(true);

			// A sync failure is not fatal: the error is shown, but the local cache is still loaded
			// below.
			try
			{
				await _service.SyncListAsync();
			}
			catch (Exception syncEx)
			{
				_logger.LogWarning(syncEx, "Contact Scanner sync failed; loading local cache");
				SetError("Failed to refresh Contact Scanner history.");
			}

			_allItems = await _service.GetLocalAsync();

			// Must happen before ApplyFilter, because NotifyPaneState reads ShowInitialLoading and
			// would otherwise leave every pane flag false.
			IsLoading = false;
			HasLoadedInitialData = true;
			CancelSearchDebounce();
			ApplyFilter();
		}
		catch (Exception ex)
		{
			// Reached when reading the cache or filtering throws; _allItems keeps its previous
			// contents.
			TrySetNetworkError(ex, _logger, "Failed to refresh Contact Scanner history.", "Failed to load Contact Scanner list");
			IsLoading = false;
			HasLoadedInitialData = true;
			NotifyPaneState();
		}
		finally
		{
			if (IsLoading)
				IsLoading = false;
			SetBusy(false);
		}
	}

	[RelayCommand]
	private void Search()
	{
		CancelSearchDebounce();
		ApplyFilter();
	}

	[RelayCommand]
	private void SetFilter(string filterName)
	{
		if (Enum.TryParse<ContactScannerListFilter>(filterName, ignoreCase: true, out var filter))
			Filter = filter;
	}

	[RelayCommand]
	async Task DeleteAsync(ScannedContactListItem? item)
	{
		// A null command parameter falls back to the current selection.
		item ??= SelectedItem;
		if (item is null) return;

		try
		{
			SetBusy(true);
			ClearError();
			await _service.DeleteAsync(item.Id);
			// Updates the cache in place instead of reloading it after the delete.
			_allItems.RemoveAll(e => e.Id == item.Id);
			if (SelectedItem?.Id == item.Id)
				SelectedItem = null;
			CancelSearchDebounce();
			ApplyFilter();
		}
		catch (Exception ex)
		{
			TrySetNetworkError(ex, _logger, "Failed to delete scanned contact.", "Failed to delete scanned contact");
		}
		finally
		{
			SetBusy(false);
		}
	}

	/// <summary>
	/// Leaves nothing selected when the id is not in the currently filtered Items.
	/// </summary>
	public void SelectById(int id) =>
		SelectedItem = Items.FirstOrDefault(i => i.Id == id);

	private void ScheduleSearchFilter()
	{
		_searchDebounce.Schedule(SearchDebounceMs);
		// Not awaited; each keystroke reschedules, and only the wait that WaitAsync reports true
		// goes on to filter.
		_ = DebounceSearchAsync();
	}

	private async Task DebounceSearchAsync()
	{
		// ConfigureAwait(true) resumes on the captured context, so Items is changed there.
		if (!await _searchDebounce.WaitAsync().ConfigureAwait(true))
			return;

		ApplyFilter();
	}

	private void CancelSearchDebounce() => _searchDebounce.Cancel();

	private void ApplyFilter()
	{
		RecomputeFilterChips();

		var term = SearchText.Trim();
		var hasSearch = term.Length > 0;

		var currentUserId = _settings.UserId;
		// The owner filter applies only when chips are shown and a user id is set. For example, if
		// every item has the same UserId, Mine and Others both show everything.
		var enforcePerson = ShowFilterChips && currentUserId is > 0;

		var filtered = new List<ScannedContactListItem>(_allItems.Count);
		foreach (var e in _allItems)
		{
			if (enforcePerson)
			{
				if (Filter == ContactScannerListFilter.Mine && e.UserId != currentUserId)
					continue;
				if (Filter == ContactScannerListFilter.Others && e.UserId == currentUserId)
					continue;
			}

			// The trimmed term must appear, ignoring case, in the name or the company.
			if (hasSearch &&
				!Contains(e.DisplayName, term) &&
				!Contains(e.CompanyName, term))
				continue;

			filtered.Add(ScannedContactListItem.FromEntity(
				e,
				currentUserId,
				showScannerAttribution: ShowsRowScannerAttribution));
		}

		// Newest first. Nullable.Compare ranks null lowest, so rows without CreatedAt go last, and
		// ties put the higher Id first.
		filtered.Sort((a, b) =>
		{
			var c = Nullable.Compare(b.CreatedAt, a.CreatedAt);
			return c != 0 ? c : b.Id.CompareTo(a.Id);
		});

		var keepId = SelectedItem?.Id;
		SuppressSelectionSync = true;
		try
		{
			// When ids match position by position, only rows whose visuals differ are replaced,
			// avoiding Clear and the scroll jump it causes.
			var sameStructure = Items.Count == filtered.Count;
			if (sameStructure)
			{
				for (var i = 0; i < filtered.Count; i++)
				{
					if (Items[i].Id != filtered[i].Id)
					{
						sameStructure = false;
						break;
					}
				}

				if (sameStructure)
				{
					for (var i = 0; i < filtered.Count; i++)
					{
						if (!Items[i].SameListVisuals(filtered[i]))
							Items[i] = filtered[i];
					}
				}
				else
				{
					Items.Clear();
					foreach (var row in filtered)
						Items.Add(row);
				}
			}
			else
			{
				Items.Clear();
				foreach (var row in filtered)
					Items.Add(row);
			}
		}
		finally
		{
			SuppressSelectionSync = false;
		}

		// Restores the selection by id, or clears it if that row was filtered out.
		SelectedItem = keepId is { } kid ? Items.FirstOrDefault(i => i.Id == kid) : null;
		NotifyPaneState();
	}

	private void RecomputeFilterChips()
	{
		// Chips show only when at least two distinct UserIds exist; an empty or single-owner cache
		// hides them.
		int? first = null;
		var hasOthers = false;
		foreach (var e in _allItems)
		{
			if (first is null)
				first = e.UserId;
			else if (e.UserId != first)
			{
				hasOthers = true;
				break;
			}
		}

		ShowFilterChips = hasOthers;
	}

	private void NotifyPaneState()
	{
		var notReady = ShowInitialLoading;
		// At most one of the three states is true, and all are false during the initial load.
		IsEmpty = _allItems.Count == 0 && !notReady;
		ShowNoMatches = _allItems.Count > 0 && Items.Count == 0 && !notReady;
		ShowList = Items.Count > 0 && !notReady;
		OnPropertyChanged(nameof(ShowInitialLoading));
		OnPropertyChanged(nameof(IsSearching));
	}

	/// <summary>
	/// A null or empty field never matches.
	/// </summary>
	private static bool Contains(string? value, string term) =>
		!string.IsNullOrEmpty(value) && value.Contains(term, StringComparison.OrdinalIgnoreCase);

	partial void OnSearchTextChanged(string value) => ScheduleSearchFilter();

	partial void OnFilterChanged(ContactScannerListFilter value)
	{
		OnPropertyChanged(nameof(IsFilterAll));
		OnPropertyChanged(nameof(IsFilterMine));
		OnPropertyChanged(nameof(IsFilterOthers));
		OnPropertyChanged(nameof(ShowsRowScannerAttribution));
		// The save is not awaited.
		_settings.SetValueAsync("contactScannerScannerFilter", value.ToString());
		CancelSearchDebounce();
		ApplyFilter();
	}

	/// <summary>
	/// ShowsRowScannerAttribution depends on ShowFilterChips, so it must be re-raised here too.
	/// </summary>
	partial void OnShowFilterChipsChanged(bool value) =>
		OnPropertyChanged(nameof(ShowsRowScannerAttribution));
}
