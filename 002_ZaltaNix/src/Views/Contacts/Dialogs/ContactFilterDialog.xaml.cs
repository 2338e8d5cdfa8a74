/*
 * A WPF window that edits a working copy of the contacts view model's applied search criteria,
 * loads saved filters into that copy, and creates, updates or deletes saved filters through the
 * view model. Every field edit, picker change, saved-filter selection and connectivity change ends
 * in RefreshSaveState, which copies the two combo box selections into Draft and sets the
 * save/delete buttons and offline caption. Two flags are raised while code fills controls so that
 * the change events this causes neither refresh early nor load a saved filter. Apply closes with a
 * normalized Draft in Result; Reset closes with empty criteria and WasReset set. Handlers attached
 * in the constructor are detached when the window closes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Controls;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Contacts.Dialogs;

/// <summary>
/// Filter dialog: saved filters, field editing, save/update/delete flyout, offline banner,
/// and Reset.
/// </summary>
public sealed partial class ContactFilterDialog : FluentWindow
{
    private readonly ContactsViewModel _viewModel;
    private readonly IConnectivityService _connectivity;
    /// <summary>
    /// Lets the window listen to Date changes on both pickers; the same descriptor is kept so
    /// OnClosed can remove exactly those handlers.
    /// </summary>
    private readonly DependencyPropertyDescriptor _dateDescriptor;

    private IReadOnlyList<UserContactSearchFilterEntity> _filters;
    /// <summary>
    /// The list the save flyout was last built from; it is compared by reference with _filters, so
    /// the menu is rebuilt only after _filters is replaced, and the initial null forces the first
    /// build.
    /// </summary>
    private IReadOnlyList<UserContactSearchFilterEntity>? _menuFilters;
    private bool _suppressSavedFilterChange;
    private bool _suppressPickerChange;

    public UserContactSearchCriteria Draft { get; private set; }
    public UserContactFilterFieldVisibility FieldVisibility { get; }
    public UserContactSearchCriteria Result { get; private set; }
    public bool WasReset { get; private set; }
    public int? SelectedSavedFilterId { get; private set; }

    public ContactFilterDialog(ContactsViewModel viewModel, IConnectivityService connectivity,
        IReadOnlyList<UserContactSearchFilterEntity> savedFilters)
    {
        _viewModel = viewModel;
        _connectivity = connectivity;
        _filters = savedFilters;
        // Draft starts as a clone of the applied criteria; Result stays unset until Apply or
        // Reset.
        Draft = viewModel.AppliedCriteria.Clone();
        FieldVisibility = viewModel.FilterVisibility;
        SelectedSavedFilterId = viewModel.SheetSelectedSavedFilterId;
        _dateDescriptor = DependencyPropertyDescriptor.FromProperty(
            CalendarDatePicker.DateProperty, typeof(CalendarDatePicker));

        // Set before InitializeComponent so bindings declared in the markup resolve against this
        // window's Draft and FieldVisibility.
        DataContext = this;
        InitializeComponent();

        // While the pickers are filled, change handlers skip RefreshSaveState; Salutation_Changed
        // still writes Draft.Salutation. The saved-filter list has its own flag inside
        // BindSavedFilters, and one refresh runs at the end.
        _suppressPickerChange = true;
        BindGreeting();
        BindDeliverability();
        SalutationField.Value = Draft.Salutation;
        _suppressPickerChange = false;
        BindSavedFilters(SelectedSavedFilterId);

        _dateDescriptor.AddValueChanged(StartDatePicker, OnDateChanged);
        _dateDescriptor.AddValueChanged(EndDatePicker, OnDateChanged);
        _connectivity.ConnectivityChanged += OnConnectivityChanged;
        Closed += OnClosed;

        RefreshSaveState();
    }

    // ---- Bindings ----------------------------------------------------------

    private void BindGreeting()
    {
        // The null entry means no greeting restriction; SyncPickersToDraft reads the selection
        // back with an as-string cast, so this entry yields null.
        GreetingBox.ItemsSource = new[]
        {
            new Pick(null, "Professional or Personal"),
            new Pick("Formal", "Professional"),
            new Pick("Personal", "Personal"),
        };
        GreetingBox.SelectedValue = Draft.GreetingType;
    }

    private void BindDeliverability()
    {
        // The null "Any" entry comes first, then one entry per enum member; the nullable cast in
        // SyncPickersToDraft turns "Any" back into null.
        List<Pick> items = new() { new Pick(null, "Any") };
        foreach (EmailDeliverabilityKind kind in Enum.GetValues<EmailDeliverabilityKind>())
            items.Add(new Pick(kind, EmailDeliverabilityStatus.GetDisplayLabel(kind)));
        DeliverabilityBox.ItemsSource = items;
        DeliverabilityBox.SelectedValue = Draft.EmailDeliverability;
    }

    private void BindSavedFilters(int? selectedId)
    {
        List<FilterPick> items = new() { new FilterPick(null, "None") };
        foreach (UserContactSearchFilterEntity row in _filters)
            items.Add(new FilterPick(row.Id, row.Name));

        // Stops SavedFilter_SelectionChanged from loading a filter while the items and selection
        // are replaced, so SelectedSavedFilterId is assigned directly afterwards.
        _suppressSavedFilterChange = true;
        SavedFilterBox.ItemsSource = items;
        SavedFilterBox.SelectedValue = selectedId;
        _suppressSavedFilterChange = false;
        SelectedSavedFilterId = selectedId;
    }

    private void LoadDraft(UserContactSearchCriteria criteria)
    {
        Draft = criteria.Clone();
        _suppressSavedFilterChange = true;
        _suppressPickerChange = true;
        // Draft is replaced rather than mutated and the window raises no property-change
        // notification, so clearing and restoring DataContext makes bindings re-read the new
        // Draft.
        DataContext = null;
        DataContext = this;
        BindGreeting();
        BindDeliverability();
        SalutationField.Value = Draft.Salutation;
        // Date changes raise OnDateChanged, which returns early while the flag is set.
        StartDatePicker.Date = Draft.LastContactedStart;
        EndDatePicker.Date = Draft.LastContactedEnd;
        _suppressPickerChange = false;
        _suppressSavedFilterChange = false;
        RefreshSaveState();
    }

    // ---- Selection ---------------------------------------------------------

    private void SyncPickersToDraft()
    {
        // A null or non-matching selected value becomes null here, clearing that constraint.
        Draft.GreetingType = GreetingBox.SelectedValue as string;
        Draft.EmailDeliverability = DeliverabilityBox.SelectedValue as EmailDeliverabilityKind?;
    }

    private void RefreshSaveState()
    {
        // Syncing first means Draft.IsActive reflects the current combo box selections. Save shows
        // only for an active draft, Delete only with a saved filter selected, and both are
        // disabled offline.
        SyncPickersToDraft();
        bool connected = _connectivity.IsConnected;
        bool active = Draft.IsActive;
        SaveFilterButton.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
        SaveFilterButton.IsEnabled = connected;
        DeleteFilterButton.Visibility = SelectedSavedFilterId.HasValue ? Visibility.Visible : Visibility.Collapsed;
        DeleteFilterButton.IsEnabled = connected;
        OfflineCaption.Visibility = connected ? Visibility.Collapsed : Visibility.Visible;

        // Rebuilding only on a new list keeps the flyout's Update entries in step with _filters
        // without recreating the menu on every edit.
        if (!ReferenceEquals(_menuFilters, _filters))
            RebuildSaveMenu();
    }

    private void RebuildSaveMenu()
    {
        _menuFilters = _filters;
        ContextMenu menu = new();

        Wpf.Ui.Controls.MenuItem createItem = new() { Header = "Create New" };
        createItem.Click += async (_, _) => await BeginCreateAsync();
        menu.Items.Add(createItem);

        if (_filters.Count > 0)
        {
            menu.Items.Add(new Separator());
            foreach (UserContactSearchFilterEntity row in _filters)
            {
                Wpf.Ui.Controls.MenuItem updateItem = new() { Header = $"Update {row.Name}" };
                // Copied into locals so each Update handler captures its own row's id and name.
                int id = row.Id;
                string currentName = row.Name;
                updateItem.Click += async (_, _) => await BeginUpdateAsync(id, currentName);
                menu.Items.Add(updateItem);
            }
        }

        SaveFilterButton.Flyout = menu;
    }

    // ---- Events ------------------------------------------------------------

    private void SavedFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressSavedFilterChange) return;

        // The "None" entry has a null Id, so choosing it clears the selection and keeps the
        // current Draft; an id missing from _filters is handled the same way.
        SelectedSavedFilterId = SavedFilterBox.SelectedValue as int?;
        if (SelectedSavedFilterId is int id)
        {
            UserContactSearchFilterEntity? entity = _filters.FirstOrDefault(row => row.Id == id);
            if (entity is not null)
            {
                // LoadDraft finishes with its own RefreshSaveState, so returning here avoids a
                // second refresh.
                LoadDraft(UserContactSearchFilterMapping.CriteriaFrom(entity.FilterData));
                return;
            }
        }

        RefreshSaveState();
    }

    private void Draft_Changed(object sender, RoutedEventArgs e) => RefreshSaveState();

    private void Salutation_Changed(object sender, RoutedEventArgs e)
    {
        // Blank or whitespace input becomes null; "  Dr  " is stored as "Dr". Draft is updated
        // even while suppressed so values set by code still reach Draft.
        Draft.Salutation = string.IsNullOrWhiteSpace(SalutationField.Value)
            ? null
            : SalutationField.Value.Trim();
        if (_suppressPickerChange) return;
        RefreshSaveState();
    }

    private void Picker_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressPickerChange) return;
        RefreshSaveState();
    }

    private void OnDateChanged(object? sender, EventArgs e)
    {
        if (_suppressPickerChange) return;
        RefreshSaveState();
    }

    private void OnConnectivityChanged(object? sender, bool connected)
    {
        // The event may be raised off the UI thread; InvokeAsync queues the refresh on the
        // dispatcher without blocking the raising thread.
        if (Dispatcher.CheckAccess())
        {
            RefreshSaveState();
            return;
        }

        Dispatcher.InvokeAsync(RefreshSaveState);
    }

    // ---- Save filter -------------------------------------------------------

    private async Task BeginCreateAsync()
    {
        string? name = await AppDialogs.ShowPromptOnHostAsync(DialogHost, "Save Filter",
            "Name this contact filter.", maxLength: 255, initialText: null, primaryText: "Save");
        // A null name ends the flow without calling the view model.
        if (name is null) return;

        // Syncs the combo boxes first so the stored criteria include the current selections.
        SyncPickersToDraft();
        SavedFilterMutation result = await _viewModel.CreateSavedFilterAsync(name, Draft);
        ApplyMutation(result);
    }

    private async Task BeginUpdateAsync(int id, string currentName)
    {
        string? name = await AppDialogs.ShowPromptOnHostAsync(DialogHost, "Save Filter",
            "Name this contact filter.", maxLength: 255, initialText: currentName, primaryText: "Save");
        if (name is null) return;

        SyncPickersToDraft();
        SavedFilterMutation result = await _viewModel.UpdateSavedFilterAsync(id, name, Draft);
        ApplyMutation(result);
    }

    private async void DeleteFilter_Click(object sender, RoutedEventArgs e)
    {
        // Returns when no saved filter is selected.
        if (SelectedSavedFilterId is not int id) return;
        bool confirmed = await AppDialogs.ShowConfirmOnHostAsync(DialogHost,
            "Delete this saved filter?", "", "Delete", "Cancel", destructive: true);
        if (!confirmed) return;

        SavedFilterMutation result = await _viewModel.DeleteSavedFilterAsync(id);
        ApplyMutation(result);
    }

    private void ApplyMutation(SavedFilterMutation result)
    {
        // On error the message shows in the error bar, and the filter list and selection stay as
        // they were.
        if (!string.IsNullOrEmpty(result.Error))
        {
            WriteErrorBar.Message = result.Error;
            WriteErrorBar.IsOpen = true;
            RefreshSaveState();
            return;
        }

        // The Empty sentinel is matched by reference and leaves the list, selection and error bar
        // untouched.
        if (ReferenceEquals(result, SavedFilterMutation.Empty)) return;

        WriteErrorBar.IsOpen = false;
        // Replacing _filters with a new list makes the next RefreshSaveState rebuild the save
        // flyout.
        _filters = result.Filters;
        BindSavedFilters(result.SelectedId);
        RefreshSaveState();
    }

    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        SyncPickersToDraft();
        // WasReset false tells the caller this result came from Apply.
        Result = Draft.Normalized();
        WasReset = false;
        DialogResult = true;
        Close();
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // Reset ignores Draft entirely and also clears the saved-filter selection.
        Result = new UserContactSearchCriteria();
        WasReset = true;
        SelectedSavedFilterId = null;
        DialogResult = true;
        Close();
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        // Detaching lets the descriptor and connectivity service drop their references to this
        // closed window.
        _dateDescriptor.RemoveValueChanged(StartDatePicker, OnDateChanged);
        _dateDescriptor.RemoveValueChanged(EndDatePicker, OnDateChanged);
        _connectivity.ConnectivityChanged -= OnConnectivityChanged;
    }

    // ---- Picker rows -------------------------------------------------------

    private sealed record Pick(object? Value, string Name);

    /// <summary>
    /// The nullable Id lets the "None" row carry null.
    /// </summary>
    private sealed record FilterPick(int? Id, string Name);
}
