/*
 * Hosts the contacts list beside a split detail pane and passes list events, toolbar clicks and
 * service events to ContactsViewModel. In normal mode, a single selection opens a
 * UserContactDetailPage in Split. In select mode, the list allows multiple selection and keeps
 * only contacts that are eligible for email lists; the chosen IDs go to AddToEmailListDialog.
 * Subscriptions are made in the constructor, made again on every Loaded without doubling, and
 * dropped in OnUnloaded, so the page can be unloaded and shown again. _suppressSelectionHandler
 * lets code change the list's selection without the selection handler reacting to it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;
using ZaltaNix.Localization;
using ZaltaNix.ViewModels;
using ZaltaNix.Views.Contacts.Dialogs;
using Wpf.Ui.Controls;
using Wpf.Ui.Extensions;
using WpfSelectionMode = System.Windows.Controls.SelectionMode;

namespace ZaltaNix.Views.Contacts;

public partial class ContactsPage : Page
{
    private readonly UserContactDataService _contactService;
    private readonly PresentationDataService _presentations;
    private readonly TeamSwitchService _teamSwitch;
    /// <summary>
    /// Kept in a field so OnUnloaded can remove the same delegate instance that was added; a fresh
    /// lambda would not match on unsubscribe.
    /// </summary>
    private readonly EventHandler<int> _contactUpdatedHandler;
    /// <summary>
    /// Also kept as one instance for removal; it reapplies list and detail state on IsSelectMode
    /// changes and the filter button look on IsFiltersActive changes.
    /// </summary>
    private readonly PropertyChangedEventHandler _selectModeHandler;
    /// <summary>
    /// The detail page currently in Split, or null when the pane shows a placeholder; its ContactId
    /// lets ShowContactDetailAsync skip reloading the same contact.
    /// </summary>
    private UserContactDetailPage? _detailPage;
    /// <summary>
    /// True while ApplySelectModeToList rewrites the list's selection, so
    /// ContactsList_SelectionChanged ignores the events that rewrite raises.
    /// </summary>
    private bool _suppressSelectionHandler;

    public ContactsViewModel ViewModel { get; }

    private static string SelectContactTitle => Strings.Contacts_Select_Title;

    private static string SelectContactMessage => Strings.Contacts_Select_Message;

    private static string SelectModeTitle => Strings.Contacts_SelectMode_Title;

    private static string SelectModeMessage => Strings.Contacts_SelectMode_Message;

    public ContactsPage(
        ContactsViewModel viewModel,
        UserContactDataService contactService,
        PresentationDataService presentations,
        TeamSwitchService teamSwitch)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = ViewModel;
        _contactService = contactService;
        _presentations = presentations;
        _teamSwitch = teamSwitch;

        // Reruns the current search whenever the contact service reports an update, invoked
        // through the page's Dispatcher so the view model command runs on the page's thread.
        _contactUpdatedHandler = async (_, _) =>
        {
            await Dispatcher.InvokeAsync(() => ViewModel.SearchContactsCommand.ExecuteAsync(null));
        };

        Loaded += async (_, _) =>
        {
            // OnUnloaded removes these and itself; a page shown again (journal back) re-adds them.
            _contactService.ContactUpdated -= _contactUpdatedHandler;
            _contactService.ContactUpdated += _contactUpdatedHandler;
            _presentations.TeamChanged -= OnTeamChanged;
            _presentations.TeamChanged += OnTeamChanged;
            _teamSwitch.StateChanged -= OnTeamSwitchState;
            _teamSwitch.StateChanged += OnTeamSwitchState;
            // _selectModeHandler is assigned further down the constructor, but this lambda only
            // runs on Loaded after construction, so the field is set by then.
            ViewModel.PropertyChanged -= _selectModeHandler;
            ViewModel.PropertyChanged += _selectModeHandler;
            Unloaded -= OnUnloaded;
            Unloaded += OnUnloaded;
            // Initialization completes before the list mode and detail pane are applied, so both
            // reflect the loaded view-model state; passing null syncs the pane instead of opening
            // a contact.
            await ViewModel.InitializeAsync();
            ApplySelectModeToList();
            await ShowDetailAsync(null);
        };
        // These subscriptions cover the time before the first Loaded; the remove-then-add pairs
        // there keep them from doubling.
        Unloaded += OnUnloaded;
        _contactService.ContactUpdated += _contactUpdatedHandler;
        _presentations.TeamChanged += OnTeamChanged;
        _teamSwitch.StateChanged += OnTeamSwitchState;
        _selectModeHandler = (_, e) =>
        {
            if (e.PropertyName == nameof(ContactsViewModel.IsSelectMode))
            {
                ApplySelectModeToList();
                ApplySelectModeToDetail();
            }
            else if (e.PropertyName == nameof(ContactsViewModel.IsFiltersActive))
            {
                ApplyFilterButtonChrome();
            }
        };
        ViewModel.PropertyChanged += _selectModeHandler;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Cancels any running contact update and clears visit filters so a later visit starts
        // without them, then detaches every handler, including this one.
        ViewModel.CancelContactUpdate();
        _presentations.TeamChanged -= OnTeamChanged;
        _teamSwitch.StateChanged -= OnTeamSwitchState;
        ViewModel.ClearVisitFilters();
        _contactService.ContactUpdated -= _contactUpdatedHandler;
        ViewModel.PropertyChanged -= _selectModeHandler;
        Unloaded -= OnUnloaded;
    }

    private void OnTeamChanged(object? sender, TeamChangedEventArgs e)
    {
        // Queued with BeginInvoke rather than run inline, so the cancel happens on the page's
        // dispatcher after the raising code has returned.
        Dispatcher.BeginInvoke(ViewModel.CancelContactUpdate);
    }

    private void OnTeamSwitchState(object? sender, EventArgs e)
    {
        // Only the start of a switch cancels the update; other state changes are ignored.
        if (_teamSwitch.IsSwitching)
        {
            ViewModel.CancelContactUpdate();
        }
    }

    private void ApplyFilterButtonChrome()
    {
        FilterButton.Appearance = ViewModel.IsFiltersActive
            ? ControlAppearance.Primary
            : ControlAppearance.Secondary;
    }

    private void Overflow_Click(object sender, RoutedEventArgs e)
    {
        if (ActionsMenuButton.ContextMenu is not { } menu)
        {
            return;
        }

        // Custom placement lets PlaceOverflowMenu compute the position each time the menu opens.
        menu.PlacementTarget = ActionsMenuButton;
        menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
        menu.CustomPopupPlacementCallback = PlaceOverflowMenu;
        menu.IsOpen = true;
    }

    private static System.Windows.Controls.Primitives.CustomPopupPlacement[] PlaceOverflowMenu(
        Size popupSize,
        Size targetSize,
        Point offset)
    {
        // Aligns the menu's right edge with the button's right edge and places it 4 px below the
        // button, measured from the button's top-left; for a 40×32 button and a 200-wide menu the
        // point is (-160, 36).
        return
        [
            new System.Windows.Controls.Primitives.CustomPopupPlacement(
                new Point(targetSize.Width - popupSize.Width, targetSize.Height + 4),
                System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal)
        ];
    }

    private void ReportProblem_Click(object sender, RoutedEventArgs e)
    {
        var helpScout = ZaltaNix.App.GetService<HelpScoutSupportService>();
        helpScout.OpenReportProblem(Window.GetWindow(this));
    }

    private async void Filters_Click(object sender, RoutedEventArgs e) =>
        await OpenFilterDialogAsync();

    private async void CriteriaChip_Click(object sender, RoutedEventArgs e) =>
        await OpenFilterDialogAsync();

    private async void ResetSearchAndFilters_Click(object sender, RoutedEventArgs e) =>
        await ViewModel.ResetSearchAndFiltersAsync();

    private async System.Threading.Tasks.Task OpenFilterDialogAsync()
    {
        // Saved filters are reloaded first so the dialog lists the current set.
        await ViewModel.ReloadSavedFiltersForSheetAsync();
        var dialog = new ContactFilterDialog(
            ViewModel,
            ZaltaNix.App.GetService<IConnectivityService>(),
            ViewModel.SavedFilters)
        {
            Owner = Window.GetWindow(this)
        };
        if (dialog.ShowDialog() == true && dialog.Result is { } results)
        {
            // A reset takes precedence over any returned results and clears the field filters
            // instead of applying them.
            if (dialog.WasReset)
            {
                await ViewModel.ResetFieldFiltersAsync();
            }
            else
            {
                await ViewModel.ApplyFiltersAsync(results, dialog.SelectedSavedFilterId);
            }
        }
    }

    private async void AddAllMatching_Click(object sender, RoutedEventArgs e)
    {
        // Refreshed first so CanUseEmailListSelect is current when read.
        ViewModel.RefreshEmailListAccess();
        if (!ViewModel.CanUseEmailListSelect)
        {
            var dialogs = ZaltaNix.App.GetService<IAppDialogs>();
            await dialogs.AlertAsync(
                "Add to Email List",
                "Connect to the internet to change list membership.");
            return;
        }

        // Even with connectivity, the action does nothing unless the view model currently offers
        // it.
        if (!ViewModel.ShowAddAllMatching)
        {
            return;
        }

        // The count uses N0, which adds group separators; for example, 1234 shows as 1,234 under
        // an en-US culture.
        if (ViewModel.ShouldConfirmAddAllMatching)
        {
            var dialogs = ZaltaNix.App.GetService<IAppDialogs>();
            var confirmed = await dialogs.ConfirmAsync(
                "Add Matching Contacts",
                $"Add {ViewModel.EmailableMatchCount:N0} matching contacts to an email list? You will pick the list next.",
                "Continue",
                destructive: false);
            if (!confirmed)
            {
                return;
            }
        }

        // An empty ID list ends the action silently.
        var ids = await ViewModel.FetchMatchingEmailableIdsAsync();
        if (ids.Count == 0)
        {
            return;
        }

        // exitSelectMode is false because this path works from the search results rather than a
        // manual selection.
        await ShowAddToListDialogAsync(ids, exitSelectMode: false);
    }

    private void ApplySelectModeToList()
    {
        // Changing the selection below raises SelectionChanged; the flag, reset in finally even on
        // an exception, keeps that handler from opening a detail page or recounting.
        _suppressSelectionHandler = true;
        try
        {
            if (ViewModel.IsSelectMode)
            {
                ContactsList.SelectionMode = WpfSelectionMode.Multiple;
                ContactsList.SelectedItem = null;
                ContactsList.SelectedItems.Clear();
            }
            else
            {
                ContactsList.SelectionMode = WpfSelectionMode.Single;
                ContactsList.SelectedItems.Clear();
            }

            // Both modes start with nothing selected, so the selected-for-list count goes back to
            // zero.
            ViewModel.SetSelectedForListCount(0);
        }
        finally
        {
            _suppressSelectionHandler = false;
        }
    }

    private void SelectForEmailList_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.RefreshEmailListAccess();
        ViewModel.EnterSelectModeCommand.Execute(null);
    }

    private void CancelSelectMode_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ExitSelectModeCommand.Execute(null);
    }

    private async void AddSelectedToList_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.RefreshEmailListAccess();
        if (!ViewModel.CanConfirmAddToList)
        {
            return;
        }

        // Reads the selection from the control itself; FilterEligibleContactIds then narrows it to
        // eligible IDs.
        var selected = ContactsList.SelectedItems.OfType<UserContactDisplayData>().ToList();
        var ids = ViewModel.FilterEligibleContactIds(selected);
        if (ids.Count == 0)
        {
            var dialogs = ZaltaNix.App.GetService<IAppDialogs>();
            await dialogs.AlertAsync(
                "Add to Email List",
                "Select one or more eligible contacts (Active with an email address).");
            return;
        }

        await ShowAddToListDialogAsync(ids, exitSelectMode: true);
    }

    private async System.Threading.Tasks.Task ShowAddToListDialogAsync(
        IReadOnlyList<int> contactIds,
        bool exitSelectMode)
    {
        var dialog = new AddToEmailListDialog(
            ZaltaNix.App.GetService<EmailListDataService>(),
            contactIds)
        {
            Owner = Window.GetWindow(this)
        };
        if (dialog.ShowDialog() != true || dialog.Result is null)
        {
            return;
        }

        var result = dialog.Result;
        // The title depends on whether any new subscribers were added, and a non-blank message
        // replaces the body; for example, zero new subscribers and an empty message show "Already
        // on List" as both title and body.
        var summary = result.NewSubscribers > 0 ? "Contacts Added" : "Already on List";
        var text = string.IsNullOrWhiteSpace(result.Message) ? summary : result.Message;
        var dialogs = ZaltaNix.App.GetService<IAppDialogs>();
        await dialogs.AlertAsync(summary, text);

        if (exitSelectMode)
        {
            var wasDetailOpen = _detailPage?.ContactId;
            if (wasDetailOpen is { } openId && contactIds.Contains(openId))
            {
                await ShowDetailAsync(openId);
            }

            ViewModel.ExitSelectModeCommand.Execute(null);
        }
    }

    private void ApplySelectModeToDetail()
    {
        if (ViewModel.IsSelectMode)
        {
            // Select mode replaces the detail with a placeholder and forgets the page, so leaving
            // select mode builds a new detail page even for the same contact.
            Split.ShowEmpty(SelectModeTitle, SelectModeMessage);
            _detailPage = null;
        }
        else
        {
            SyncNonSelectDetail();
        }
    }

    private void SyncNonSelectDetail()
    {
        // Hands the split, the suppression flag, the placeholder texts, the selected contact's Id
        // and the callbacks to the shared helper, which decides whether to show, keep or clear the
        // detail; onShowDetail starts the load without awaiting it.
        FeatureSplitDetailSync.Apply(
            Split,
            _suppressSelectionHandler,
            listEmpty: false,
            noListTitle: SelectContactTitle,
            noListMessage: SelectContactMessage,
            noSelectionTitle: SelectContactTitle,
            noSelectionMessage: SelectContactMessage,
            selectedId: ViewModel.SelectedContact?.Id,
            getDetailId: () => _detailPage?.ContactId,
            onShowDetail: id => _ = ShowContactDetailAsync(id),
            onClearDetail: () => _detailPage = null);
    }

    private async void ContactsList_SelectionChanged(
        object sender,
        SelectionChangedEventArgs e)
    {
        if (_suppressSelectionHandler)
        {
            return;
        }

        if (ViewModel.IsSelectMode)
        {
            // AddedItems is copied with ToList before the loop; each Remove changes the selection
            // and raises this handler again, and with nothing added that call only recounts.
            foreach (var item in e.AddedItems.OfType<UserContactDisplayData>().ToList())
            {
                if (!item.IsEligibleForEmailList)
                {
                    ContactsList.SelectedItems.Remove(item);
                }
            }

            // Counts only eligible items, so the number matches what AddSelectedToList_Click will
            // send.
            var count = ContactsList.SelectedItems.OfType<UserContactDisplayData>()
                .Count(c => c.IsEligibleForEmailList);
            ViewModel.SetSelectedForListCount(count);
            return;
        }

        // Outside select mode, the view model's SelectedContact, not the event args, decides which
        // contact opens.
        if (ViewModel.SelectedContact is null)
        {
            return;
        }

        await ShowContactDetailAsync(ViewModel.SelectedContact.Id);
    }

    private async void ContactsList_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // An offset of 0 never pages, so layout at the top of the list cannot trigger a load;
        // IsNearEnd judges closeness to the end using ContactsThresholdPx.
        if (e.VerticalOffset > 0 && InfiniteScroll.IsNearEnd(e, InfiniteScroll.ContactsThresholdPx))
        {
            await ViewModel.LoadNextPageCommand.ExecuteAsync(null);
        }
    }

    private void NewContact_Click(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.CanCreateContacts)
        {
            return;
        }

        var dialog = new EditContactDialog
        {
            Owner = Window.GetWindow(this)
        };
        // Only a dialog that closed with DialogResult true (a successful save or delete) refreshes
        // the list; the search task is not awaited.
        if (dialog.ShowDialog() == true)
        {
            _ = ViewModel.SearchContactsCommand.ExecuteAsync(null);
        }
    }

    private async void UpdateContactsMenu_Click(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.ActionsEnabled)
        {
            return;
        }

        await ViewModel.UpdateContactsCommand.ExecuteAsync(null);
    }

    private async void SearchBox_QuerySubmitted(object sender, RoutedEventArgs e)
    {
        await ViewModel.SearchContactsCommand.ExecuteAsync(null);
    }

    private async Task ShowDetailAsync(int? contactId)
    {
        // A null ID means no particular contact, so the pane is synced from the current selection
        // state.
        if (contactId is null)
        {
            SyncNonSelectDetail();
            return;
        }

        await ShowContactDetailAsync(contactId.Value);
    }

    private async Task ShowContactDetailAsync(int contactId)
    {
        // Reselecting the contact already shown keeps the loaded page and skips a reload.
        if (_detailPage is not null && _detailPage.ContactId == contactId)
        {
            return;
        }

        // The field is replaced before loading, so a later selection compares against this page's
        // ContactId even while its load is still running.
        _detailPage = new UserContactDetailPage();
        Split.ShowDetail(
            _detailPage,
            $"contactId={contactId}");
        await _detailPage.LoadContactAsync(contactId);
    }
}
