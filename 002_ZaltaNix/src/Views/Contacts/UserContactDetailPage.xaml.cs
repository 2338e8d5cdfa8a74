/*
 * Displays one contact's details, bound to a view model taken from the app's service provider. The
 * contact id constructor defers loading to the Loaded event, and Unloaded disposes the view model.
 * Each click handler takes its data from the view model's Entity or from the sender's Tag. It
 * checks the view model's capability flags before opening the QR code, edit or add-to-list dialog,
 * asking to confirm a list removal, navigating to a sent email, or launching a mailto or tel link.
 * After the edit or add-to-list dialog returns true, the affected view model data is reloaded.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Models.SentEmails;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using ZaltaNix.Views;
using ZaltaNix.Views.Contacts;
using ZaltaNix.Views.Contacts.Dialogs;
using ZaltaNix.Views.QRCode;
using ZaltaNix.Views.SentEmails;

namespace ZaltaNix.Views.Contacts;

public partial class UserContactDetailPage : Page
{
    public UserContactDetailViewModel ViewModel { get; }

    /// <summary>
    /// Read through to the view model, so it reflects whatever InitializeAsync was last given.
    /// </summary>
    public int? ContactId => ViewModel.ContactId;

    public UserContactDetailPage()
    {
        InitializeComponent();
        ViewModel = App.GetService<UserContactDetailViewModel>();
        DataContext = ViewModel;
        Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Detaching first means a later Unloaded cannot dispose the view model a second time.
        Unloaded -= OnUnloaded;
        ViewModel.Dispose();
    }

    public UserContactDetailPage(int? contactId) : this()
    {
        // Loading waits for Loaded. With the parameterless constructor, a caller must invoke
        // LoadContactAsync itself.
        Loaded += async (_, _) => await LoadContactAsync(contactId);
    }

    public Task LoadContactAsync(int? contactId) => ViewModel.InitializeAsync(contactId);

    private void SendEmail_Click(object sender, RoutedEventArgs e)
    {
        // Both checks are needed: Entity guards the id lookup, and SendEmailEnabled is the view
        // model's own gate.
        if (ViewModel.Entity is null || !ViewModel.SendEmailEnabled)
            return;

        EmailComposeNavigation.OpenFromPage(
            this,
            TokenAuthUrl.ComposeEmailPathForContact(ViewModel.Entity.Id));
    }

    private void QrCode_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.Entity is null)
            return;

        var vCard = ViewModel.BuildVCard();
        // The vCard text built by the view model is what the dialog receives, together with the
        // contact's full name.
        var dialog = new QRCodeDialog(ViewModel.FullName, vCard)
        {
            Owner = Window.GetWindow(this)
        };
        dialog.ShowDialog();
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.Entity is null || !ViewModel.CanEdit)
            return;

        var dialog = new EditContactDialog(ViewModel.Entity)
        {
            Owner = Window.GetWindow(this)
        };

        // The reload is started but not awaited, so the handler returns immediately. A cancelled
        // edit causes no reload.
        if (dialog.ShowDialog() == true)
            _ = ViewModel.ReloadAsync();
    }

    private async void AddToEmailList_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.Entity is null || !ViewModel.CanAddToEmailList)
            return;

        var emailLists = App.GetService<EmailListDataService>();
        // Lists the contact already belongs to are excluded, so the picker offers only new ones.
        // The dialog receives a one-element id array.
        var excludeIds = ViewModel.EmailListMemberships.Select(m => m.EmailListId).ToList();
        var dlg = new AddToEmailListDialog(emailLists, new[] { ViewModel.Entity.Id }, excludeIds)
        {
            Owner = Window.GetWindow(this)
        };

        if (dlg.ShowDialog() == true)
        {
            // Memberships are refreshed before the message, so the page already shows the new list
            // when the alert appears.
            await ViewModel.LoadEmailListMembershipsAsync();
            if (dlg.Result is { } r)
            {
                // The title depends on NewSubscribers: 1 gives "Contact Added" and 0 gives
                // "Already on List". A blank Message falls back to the title as the body.
                var title = r.NewSubscribers > 0 ? "Contact Added" : "Already on List";
                var body = string.IsNullOrWhiteSpace(r.Message)
                    ? title
                    : r.Message;

                await App.GetService<ZaltaNix.Contracts.IAppDialogs>().AlertAsync(
                    title,
                    body);
            }
        }
    }

    private async void RemoveFromEmailList_Click(object sender, RoutedEventArgs e)
    {
        // The membership comes from the clicked element's Tag, which is bound to the row's data.
        // Other senders are ignored.
        if (sender is not FrameworkElement { Tag: UserContactEmailListMembershipEntity membership })
            return;

        if (ViewModel.Entity is null)
            return;

        // Any false value of this flag is reported with the offline message.
        if (!ViewModel.CanRemoveFromEmailList)
        {
            await App.GetService<ZaltaNix.Contracts.IAppDialogs>().AlertAsync(
                "Offline",
                "Connect to the internet to change list membership.");
            return;
        }

        var name = ViewModel.FullName;
        var confirmed = await App.GetService<ZaltaNix.Contracts.IAppDialogs>().ConfirmAsync(
            "Remove from list",
            $"{name} will be removed from \"{membership.ListName}\". They are not deleted from Contacts.",
            "Remove",
            destructive: true);

        if (!confirmed)
            return;

        try
        {
            // Failures are caught here because this is an async void handler, so they appear as an
            // alert instead of escaping.
            await ViewModel.RemoveFromEmailListAsync(membership);
        }
        catch (Exception ex)
        {
            await App.GetService<ZaltaNix.Contracts.IAppDialogs>().AlertAsync(
                "Remove from list",
                ex.Message);
        }
    }

    private void SentEmailRow_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: SentEmailMessageResponse item })
            return;

        var page = new SentEmailDetailPage(item.Id, item);
        // Inside a FeatureSplitView, the page is pushed into its detail pane; otherwise the shell
        // navigates. Both receive the same key, for example "contactSentEmail=42" for id 42.
        var splitView = VisualTreeHelpers.FindVisualParent<FeatureSplitView>(this);
        if (splitView is not null)
            splitView.PushDetail(page, $"contactSentEmail={item.Id}");
        else
            ShellNavigation.NavigateTo(this, page, $"contactSentEmail={item.Id}");
    }

    private void FieldLink_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: ContactDetailFieldRow row })
            return;

        switch (row.LinkKind)
        {
            case ContactDetailLinkKind.Email:
                TryStart($"mailto:{row.Value}");
                break;
            case ContactDetailLinkKind.Phone:
            case ContactDetailLinkKind.Mobile:
                TryStart($"tel:{row.Value}");
                break;
        }
    }

    private static void TryStart(string uri)
    {
        try
        {
            // UseShellExecute hands the URI to the system's registered handler. Any exception is
            // swallowed, so a failed launch does nothing visible.
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
        }
        catch
        {
            // ignored
        }
    }
}
