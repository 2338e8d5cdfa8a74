/*
 * Shows one sent email in the detail pane, getting its view model from the app services and
 * loading the message once the page is in the visual tree. Back navigation tries the enclosing
 * split view first, then shell history. It opens a new list page only when no split view encloses
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.SentEmails;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.SentEmails;

public partial class SentEmailDetailPage : Page
{
    public SentEmailDetailViewModel ViewModel { get; }

    public SentEmailDetailPage(int messageId, SentEmailMessageResponse? seed = null)
    {
        InitializeComponent();
        ViewModel = App.GetService<SentEmailDetailViewModel>();
        DataContext = ViewModel;

        // Finding the visual parent needs the page to be attached, so back visibility and loading
        // wait for Loaded. Loaded can fire again when the page is re-attached, which runs both
        // again.
        Loaded += async (_, _) =>
        {
            ApplyBackVisibility();
            await ViewModel.InitializeAsync(messageId, seed);
        };
    }

    private void ApplyBackVisibility()
    {
        var parent = VisualTreeHelpers.FindVisualParent<FeatureSplitView>(this);
        // Outside a split view the back button always shows; inside one it shows only when that
        // split view can go back.
        ViewModel.ShowBack = parent is null || parent.CanGoBack;
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        var parent = VisualTreeHelpers.FindVisualParent<FeatureSplitView>(this);
        if (parent?.TryGoBack() == true) return;
        if (ShellNavigation.TryGoBack(this, nameof(SentEmailDetailPage))) return;
        // Inside a split view that could not go back, nothing more happens.
        if (parent is not null) return;

        ShellNavigation.NavigateTo(this, new SentEmailsPage(), "from=SentDetail");
    }

    private void SendEmail_Click(object sender, RoutedEventArgs e)
    {
        var contactId = ViewModel.Message?.ComposeContactId;
        // Without a compose contact id there is nothing to prefill, so the click does nothing.
        if (contactId is null) return;

        EmailComposeNavigation.OpenFromPage(this, new SendEmailComposePrefill
        {
            ContactId = contactId
        });
    }
}
