/*
 * Shows a modal picker for adding a fixed set of contact ids to one email list. When the window
 * loads, it fetches the lists from the data service, passing the ids to exclude. It keeps the full
 * result in _allLists, and the search box filters that in-memory copy into the list box. The Add
 * button and a double-click both go through ConfirmAddAsync. _isAdding lets only one add run at a
 * time. On success the service result is stored in Result, DialogResult is set to true and the
 * window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Contacts.Dialogs;

public partial class AddToEmailListDialog : FluentWindow
{
    private readonly EmailListDataService _emailLists;
    private readonly IReadOnlyList<int> _contactIds;
    /// <summary>
    /// Copied into a set. It is passed to the fetch and also changes which empty-hint message
    /// appears.
    /// </summary>
    private readonly HashSet<int> _excludeListIds;
    /// <summary>
    /// Always the full fetched list, never the filtered subset, so clearing the search brings every
    /// list back. It starts empty, so filtering before the load finishes shows the "no lists" hint
    /// instead of failing.
    /// </summary>
    private List<EmailListEntity> _allLists = new();
    /// <summary>
    /// True while an add request is awaiting the service. It blocks re-entry from the button and
    /// double-click, and keeps Add disabled even when the selection changes.
    /// </summary>
    private bool _isAdding;

    public AddToEmailListDialog(
        EmailListDataService emailLists,
        IReadOnlyList<int> contactIds,
        IEnumerable<int>? excludeListIds = null)
    {
        _emailLists = emailLists;
        _contactIds = contactIds;
        _excludeListIds = excludeListIds is null
            ? new HashSet<int>()
            : excludeListIds.ToHashSet();
        InitializeComponent();
        // Loading starts only once the window raises Loaded. Failures are shown as an alert inside
        // this window rather than thrown.
        Loaded += async (_, _) => await LoadListsAsync();

        ListsBox.SelectionChanged += (_, _) =>
        {
            AddButton.IsEnabled = ListsBox.SelectedItem is not null && !_isAdding;
        };
    }

    public AddContactsToListResult? Result { get; private set; }

    private async Task LoadListsAsync()
    {
        try
        {
            var lists = await _emailLists.GetListsForPickerAsync(_excludeListIds);
            _allLists = lists;
            // Re-applies whatever was typed before the fetch completed.
            ApplyFilter(SearchBox.Text);
        }
        catch (Exception ex)
        {
            // On failure, _allLists and the list box stay as they were, which is empty on the
            // first load.
            await AppDialogs.ShowAlertOnHostAsync(DialogHost,
                "Email Lists",
                ex.Message);
        }
    }

    private void ApplyFilter(string? query)
    {
        // A null or blank query becomes empty and shows every list; for example, "  news "
        // searches for "news".
        var q = query?.Trim() ?? string.Empty;
        var filtered = string.IsNullOrEmpty(q)
            ? _allLists
            : _allLists.Where(l => l.Name.Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();

        ListsBox.ItemsSource = filtered;
        EmptyHint.Visibility = filtered.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        // The order of checks matters. No lists at all wins first; any exclusion plus an empty
        // result shows the "already on every list" text, even when it is the search that matched
        // nothing.
        if (_allLists.Count == 0)
            EmptyHint.Text = "No lists in My lists. Create one from Email Lists first.";
        else if (filtered.Count == 0 && _excludeListIds.Count > 0)
            EmptyHint.Text = "This contact is already on every available list.";
        else if (filtered.Count == 0)
            EmptyHint.Text = "No lists match your search.";
    }

    private void SearchBox_TextChanged(
        AutoSuggestBox sender,
        AutoSuggestBoxTextChangedEventArgs args)
    {
        ApplyFilter(SearchBox.Text);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private async void ListsBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // A double-click on empty space with nothing selected does nothing.
        if (ListsBox.SelectedItem is EmailListEntity)
            await ConfirmAddAsync();
    }

    private async void Add_Click(object sender, RoutedEventArgs e) => await ConfirmAddAsync();

    private async Task ConfirmAddAsync()
    {
        if (_isAdding)
            return;

        if (ListsBox.SelectedItem is not EmailListEntity list)
            return;

        if (_contactIds.Count == 0)
            return;

        // Checked before any service call, so an offline attempt leaves _isAdding and the button
        // untouched.
        if (!_emailLists.IsOnline)
        {
            await AppDialogs.ShowAlertOnHostAsync(DialogHost,
                "Offline",
                "Connect to the internet to change list membership.");
            return;
        }

        // Set before the await so a second click during the request returns at the first guard.
        _isAdding = true;
        AddButton.IsEnabled = false;
        try
        {
            var result = await _emailLists.AddContactsAsync(list.Id, _contactIds);
            Result = result;
            DialogResult = true;
            // The window closes only after the service call succeeds, so a failed add keeps the
            // dialog open.
            Close();
        }
        catch (Exception ex)
        {
            await AppDialogs.ShowAlertOnHostAsync(DialogHost,
                "Add to Email List",
                ex.Message);
            // Reset so the user can retry. Add is re-enabled only if a list is still selected.
            _isAdding = false;
            AddButton.IsEnabled = ListsBox.SelectedItem is not null;
        }
    }
}
