/*
 * Hosts the recipient editor for an email being composed, sharing the compose page's view model
 * and session. The constructor wires the recipients view model to dialog callbacks, so contact
 * creation and editing run through this page's modal EditContactDialog. Clicks and Enter presses
 * in the local and remote result lists add the contact under the pointer or the selection by
 * running a view model command. List attachment goes through a picker dialog, with an optional
 * confirmation. Leaving the page by either button refreshes the compose view model from the shared
 * session before navigating back.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.ViewModels;
using ZaltaNix.Views.Contacts;

namespace ZaltaNix.Views.Email;

public partial class SendEmailComposeRecipientsPage : Page
{
    private readonly SendEmailComposeViewModel _composeViewModel;

    public SendEmailComposeRecipientsViewModel ViewModel { get; }

    /// <summary>
    /// The compose view model must be non-null because its Session seeds this page on load, and it
    /// is refreshed again on close.
    /// </summary>
    public SendEmailComposeRecipientsPage(SendEmailComposeViewModel composeViewModel)
    {
        ArgumentNullException.ThrowIfNull(composeViewModel);

        _composeViewModel = composeViewModel;
        InitializeComponent();
        ViewModel = App.GetService<SendEmailComposeRecipientsViewModel>();
        DataContext = ViewModel;
        // The view model calls these delegates and awaits them; each returns the saved contact, or
        // null when the dialog is dismissed.
        ViewModel.RequestCreateContact = CreateContactFromEmailAsync;
        ViewModel.RequestEditContact = EditContactAsync;
        Loaded += OnLoaded;
        // Cancels any in-flight view model work so it does not outlive the page.
        Unloaded += (_, _) => ViewModel.CancelPendingWork();
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen("email");
        // Runs on every Loaded event, so returning to the page re-initializes from the current
        // session state.
        await ViewModel.InitializeAsync(_composeViewModel.Session);
    }

    private void Next_Click(object sender, RoutedEventArgs e) => CloseEditor();

    private void Back_Click(object sender, RoutedEventArgs e) => CloseEditor();

    /// <summary>
    /// Pushes session changes back into the compose view model first, so the compose page shows
    /// them whether it is reached by going back or by a new navigation. If there is no back entry,
    /// a fresh compose page is built around the same view model.
    /// </summary>
    private void CloseEditor()
    {
        _composeViewModel.RefreshFromSession();
        _composeViewModel.SchedulePreviewRefresh();
        if (!ShellNavigation.TryGoBack(this, "SendEmailComposeRecipientsPage"))
        {
            ShellNavigation.NavigateTo(
                this,
                new SendEmailComposePage(_composeViewModel),
                "from=RecipientsNext");
        }
    }

    private void SearchResults_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        TryAddFromClick(e, ViewModel.AddContactCommand);
    }

    private void SearchResults_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
        {
            TryAddSelected(sender, ViewModel.AddContactCommand);
        }
    }

    private void RemoteResults_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        TryAddFromClick(e, ViewModel.AddRemoteContactCommand);
    }

    private void RemoteResults_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
        {
            TryAddSelected(sender, ViewModel.AddRemoteContactCommand);
        }
    }

    /// <summary>
    /// Walks up from the clicked element to find the row's contact. Clicks on a list's scrollbar
    /// are ignored, so dragging it does not add the row beneath the pointer.
    /// </summary>
    private void TryAddFromClick(System.Windows.Input.MouseButtonEventArgs e, System.Windows.Input.ICommand command)
    {
        if (e.OriginalSource is not DependencyObject source)
        {
            return;
        }

        if (FindAncestor<System.Windows.Controls.Primitives.ScrollBar>(source) is not null)
        {
            return;
        }

        if (FindAncestor<System.Windows.Controls.ListViewItem>(source)?.DataContext is not UserContactDisplayData contact)
        {
            return;
        }

        TryAdd(contact, command);
    }

    private void TryAddSelected(object sender, System.Windows.Input.ICommand command)
    {
        if (sender is System.Windows.Controls.ListView list &&
            list.SelectedItem is UserContactDisplayData contact)
        {
            TryAdd(contact, command);
        }
    }

    /// <summary>
    /// Does nothing while a recipient is still being verified, which keeps a second add from
    /// starting mid-check.
    /// </summary>
    private void TryAdd(UserContactDisplayData contact, System.Windows.Input.ICommand command)
    {
        if (ViewModel.IsVerifyingRecipient)
        {
            return;
        }

        if (command.CanExecute(contact))
        {
            command.Execute(contact);
        }
    }

    /// <summary>
    /// The starting element itself counts as a match, so a click directly on a ListViewItem returns
    /// that item.
    /// </summary>
    private static T? FindAncestor<T>(DependencyObject? current)
        where T : DependencyObject
    {
        while (current is not null)
        {
            if (current is T match)
            {
                return match;
            }

            current = System.Windows.Media.VisualTreeHelper.GetParent(current);
        }

        return null;
    }

    private System.Threading.Tasks.Task<UserContactEntity?> CreateContactFromEmailAsync(string email) =>
        ShowContactDialogAsync(null, email);

    private System.Threading.Tasks.Task<UserContactEntity?> EditContactAsync(UserContactEntity contact) =>
        ShowContactDialogAsync(contact, null);

    /// <summary>
    /// ShowDialog blocks until the dialog closes, so the returned task is already complete. Only an
    /// explicit true result yields SavedContact; cancel or close yields null.
    /// </summary>
    private System.Threading.Tasks.Task<UserContactEntity?> ShowContactDialogAsync(
        UserContactEntity? contact,
        string? prepopulatedQuery)
    {
        var dialog = new EditContactDialog(contact, prepopulatedQuery)
        {
            Owner = Window.GetWindow(this),
        };

        return System.Threading.Tasks.Task.FromResult(
            dialog.ShowDialog() is true ? dialog.SavedContact : null);
    }

    private async void SendToList_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var owner = Window.GetWindow(this);
        // The picker gets the lists already attached so it can show them as preselected.
        var dialog = new SendEmailComposeListPickerDialog(
            ViewModel.AvailableLists,
            ViewModel.Session.AttachedLists.Select(item => item.Id))
        {
            Owner = owner,
        };

        if (dialog.ShowDialog() is not true)
        {
            return;
        }

        var selected = dialog.SelectedLists;
        // An empty selection is passed on as an empty list at once, without the confirmation
        // prompt.
        if (selected.Count == 0)
        {
            ViewModel.RequestAttachLists([]);
            return;
        }

        // Contacts and lists cannot be combined, so the user must confirm before the chosen
        // contacts are dropped. Declining leaves the recipients unchanged.
        if (ViewModel.WouldClearChipsForListAttach)
        {
            var confirmed = await App.GetService<IAppDialogs>().ConfirmAsync(
                "Replace recipients with lists?",
                "An email can go to individual contacts or lists, not both. Your selected contacts will be cleared.",
                "Use Lists",
                destructive: true);
            if (!confirmed)
            {
                return;
            }
        }

        ViewModel.RequestAttachLists(selected);
    }
}
