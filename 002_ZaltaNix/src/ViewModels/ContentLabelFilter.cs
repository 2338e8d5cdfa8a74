/*
 * Holds the current label filter for presentations. It loads labels through the catalog queries,
 * caches the ids of presentations carrying the selected label, and answers Allows per id.
 * ReloadAsync refreshes the labels and cached ids, and RebuildOptions then refreshes the combo-box
 * names. The select methods return whether the filter changed, so callers reload only then. "All
 * labels" stands for no selection throughout.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.ViewModels;

public sealed partial class ContentLabelFilter : ObservableObject
{
	private readonly IPresentationCatalogQueries _catalog;
	private List<LabelEntity> _labels = [];
	private HashSet<int> _selectedPresentationIds = [];

	public ObservableCollection<string> Options { get; } = [];

	[ObservableProperty]
	private string _selectedOption = "All labels";

	public int? SelectedLabelId { get; private set; }

	public bool HasSelectedLabel => SelectedLabelId.HasValue;

	public string ButtonText => SelectedLabelId.HasValue ? SelectedOption : "Labels";

	public ContentLabelFilter(IPresentationCatalogQueries catalog)
	{
		_catalog = catalog;
		// _labels is still empty here, so Options gets only what PresentationLabelFilter.Options
		// yields for no names.
		RebuildOptions();
	}

	/// <summary>
	/// With no label selected every id passes; otherwise only ids in the cached set do.
	/// </summary>
	public bool Allows(int presentationId) =>
		!SelectedLabelId.HasValue || _selectedPresentationIds.Contains(presentationId);

	public async Task ReloadAsync()
	{
		_labels = await _catalog.GetAllLabelsAsync();
		// If the selected label has vanished, the selection and cached ids are dropped; otherwise
		// its ids are refetched. Options are not rebuilt here.
		if (SelectedLabelId is { } id)
		{
			if (!_labels.Any(l => l.Id == id))
			{
				SelectedLabelId = null;
				_selectedPresentationIds = [];
			}
			else
				_selectedPresentationIds = await _catalog.GetPresentationIdsForLabelAsync(id);
		}
	}

	/// <summary>Maps a combo-box label back to a database label id, without changing selection.</summary>
	public int? FindLabelId(string? name)
	{
		var chosen = name?.Trim() ?? string.Empty;
		if (string.IsNullOrEmpty(chosen) || chosen.Equals("All labels", StringComparison.OrdinalIgnoreCase))
			return null;
		return _labels.FirstOrDefault(l => l.Name.Equals(chosen, StringComparison.OrdinalIgnoreCase))?.Id;
	}

	/// <summary>Selects a label by name. Returns false when nothing actually changed, so the
	/// caller can skip a needless reload (avoids flash/scroll jitter).</summary>
	public async Task<bool> SelectAsync(string? name)
	{
		var chosen = name?.Trim() ?? string.Empty;
		// Blank input or "All labels" in any case means clear. It reports a change only if a label
		// was selected.
		if (string.IsNullOrEmpty(chosen) || chosen.Equals("All labels", StringComparison.OrdinalIgnoreCase))
		{
			if (SelectedLabelId is null)
			{
				SelectedOption = "All labels";
				return false;
			}
			Clear();
			return true;
		}

		var match = _labels.FirstOrDefault(
			l => l.Name.Equals(chosen, StringComparison.OrdinalIgnoreCase));
		// An unknown name restores the shown option to the current selection and reports no
		// change.
		if (match is null)
		{
			SelectedOption = DisplayNameFor(SelectedLabelId);
			return false;
		}

		if (SelectedLabelId == match.Id)
		{
			SelectedOption = match.Name;
			return false;
		}

		SelectedLabelId = match.Id;
		SelectedOption = match.Name;
		_selectedPresentationIds = await _catalog.GetPresentationIdsForLabelAsync(match.Id);
		return true;
	}

	/// <summary>Selects a label directly by id — for cross-page selection from label management.</summary>
	public async Task<bool> SelectByIdAsync(int labelId)
	{
		var match = _labels.FirstOrDefault(l => l.Id == labelId);
		if (match is null)
			return false;
		if (SelectedLabelId == match.Id)
			return false;
		SelectedLabelId = match.Id;
		SelectedOption = match.Name;
		_selectedPresentationIds = await _catalog.GetPresentationIdsForLabelAsync(match.Id);
		// Setting SelectedLabelId raises nothing, and SelectedOption notifies only when its value
		// differs. So the dependent properties are raised here explicitly.
		OnPropertyChanged(nameof(ButtonText));
		OnPropertyChanged(nameof(HasSelectedLabel));
		return true;
	}

	public void Clear()
	{
		SelectedLabelId = null;
		_selectedPresentationIds = [];
		SelectedOption = "All labels";
	}

	public void RebuildOptions()
	{
		var names = PresentationLabelFilter.Options(_labels.Select(l => l.Name));
		// Only touch the list when a label was actually added/removed/renamed, so the
		// combo box is not torn apart after every reload.
		if (Options.Count == names.Count && Options.SequenceEqual(names))
			return;

		Options.Clear();
		foreach (var name in names)
			Options.Add(name);
		// After the list is replaced, the option is reassigned so the combo box shows the current
		// label again. It shows "All labels" if the id has no name.
		SelectedOption = DisplayNameFor(SelectedLabelId);
		OnPropertyChanged(nameof(ButtonText));
		OnPropertyChanged(nameof(HasSelectedLabel));
	}

	private string DisplayNameFor(int? labelId)
	{
		if (labelId is null)
			return "All labels";
		var id = labelId.Value;
		// An id with no matching label also displays as "All labels".
		return _labels.FirstOrDefault(l => l.Id == id)?.Name ?? "All labels";
	}

	partial void OnSelectedOptionChanged(string value)
	{
		OnPropertyChanged(nameof(ButtonText));
		OnPropertyChanged(nameof(HasSelectedLabel));
	}
}
