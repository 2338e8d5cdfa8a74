using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Email;

/// <summary>Compose page for a new email. Editors for recipients, templates, files and spaces are pushed as
/// child pages that share this page's view model. A new page takes its prefill from the constructor or from
/// the pending-prefill slot of `EmailComposeNavigation`; a page built on an existing view model does not
/// re-initialize it.</summary>
public partial class SendEmailComposePage : Page
{
    public SendEmailComposeViewModel ViewModel { get; }

    public SendEmailComposePage() : this(prefill: null) { }

    public SendEmailComposePage(SendEmailComposePrefill? prefill) : this(prefill, null) { }

    /// <summary>Builds the page on an existing compose view model, so edits made in child pages are kept
    /// when returning to the compose page.</summary>
    public SendEmailComposePage(SendEmailComposeViewModel existingViewModel) : this(null, existingViewModel) { }

    private SendEmailComposePage(SendEmailComposePrefill? prefill, SendEmailComposeViewModel? existingViewModel)
    {
        InitializeComponent();
        if (existingViewModel is not null)
        {
            ViewModel = existingViewModel;
        }
        else
        {
            ViewModel = App.GetService<SendEmailComposeViewModel>();
            var pending = EmailComposeNavigation.TakePendingPrefill();
            // An explicit prefill wins. The pending slot is still taken and so cleared, so a stale
            // prefill cannot reach a later page.
            var initPrefill = prefill ?? pending;
            ViewModel.Initialize(initPrefill);
        }
        DataContext = ViewModel;
        WireNavigationCallbacks();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen("email");
        // Rewired on every load because the view model may be shared with a new page instance.
        // Each setter replaces the delegate, so the view model always calls the page shown last.
        WireNavigationCallbacks();
        // Sync from the session, hydrate any prefill, then schedule a fresh preview.
        ViewModel.RefreshFromSession();
        // A failed prefill lookup is ignored, so the compose page still opens with whatever the
        // session holds.
        try { await ViewModel.HydratePrefillAsync(); } catch { }
        ViewModel.SchedulePreviewRefresh();

        // The auto-push is consumed here, so after a child editor returns, this later load does
        // not open the same editor again.
        var push = ViewModel.ConsumeAutoPush();
        switch (push)
        {
            case SendEmailComposeAutoPush.Recipients:
                OpenRecipientsEditor();
                break;
            case SendEmailComposeAutoPush.Template:
                OpenTemplatesBrowser();
                break;
        }
    }

    // Asks the user before an unsent email is discarded.
    private async Task<bool> ConfirmDiscardAsync()
    {
        return await App.GetService<IAppDialogs>().ConfirmAsync(
            "Discard this email?",
            "You have not sent this email. Discarding clears this draft and returns you to a blank New Email.",
            "Discard",
            destructive: true);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Navigation callbacks stay wired; see WireNavigationCallbacks.
    }

    private void SubjectOptionsMenu_Opened(object sender, RoutedEventArgs e)
    {
        if (sender is not ContextMenu menu) return;

        // Rebuild menu items: one per saved subject line.
        menu.Items.Clear();
        foreach (var sl in ViewModel.SubjectLines)
        {
            menu.Items.Add(new Wpf.Ui.Controls.MenuItem
            {
                Header = sl.Subject,
                Command = ViewModel.SelectSubjectLineCommand,
                CommandParameter = sl,
            });
        }
    }

    /// <summary>While the preview is shown, caps the fields scroll viewer so the preview keeps its minimum
    /// height below it.</summary>
    private void FieldsScroll_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (this.FieldsScroll.Parent is not FrameworkElement host) return;

        // Example: in a host 800 high, the cap is 800 - 300 - 16 = 484. In a host 400 high, 84 is
        // lifted to the 120 floor. With no preview there is no cap.
        double maxHeight = ViewModel.ShowPreview
            ? Math.Max(FieldsMinHeight, host.ActualHeight - PreviewMinHeight - FieldsPreviewGap)
            : double.PositiveInfinity;
        // The value is set only when it changes, so a resize does not set MaxHeight to the same
        // value again.
        if (this.FieldsScroll.MaxHeight != maxHeight)
        {
            this.FieldsScroll.MaxHeight = maxHeight;
        }
    }

    private const double PreviewMinHeight = 300;
    private const double FieldsPreviewGap = 16;
    private const double FieldsMinHeight = 120;

    // ---- Navigation callbacks ----

    private void WireNavigationCallbacks()
    {
        ViewModel.RequestOpenRecipients = OpenRecipientsEditor;
        ViewModel.RequestOpenTemplates = OpenTemplatesBrowser;
        ViewModel.RequestOpenFilePicker = OpenFilePicker;
        ViewModel.RequestOpenSpacePicker = OpenSpacePicker;
        ViewModel.RequestOpenFragmentsPicker = OpenFragmentsPicker;
        ViewModel.RequestSendDialog = OpenSendDialogAsync;
        ViewModel.RequestShowPreview = ShowPreview;
        ViewModel.RequestConfirmDiscard = ConfirmDiscardAsync;
    }

    private void OpenRecipientsEditor()
    {
        ShellNavigation.NavigateTo(this, new SendEmailComposeRecipientsPage(ViewModel), "from=ComposeToRow");
    }

    private void OpenTemplatesBrowser()
    {
        ShellNavigation.NavigateTo(this, new SendEmailComposeTemplatesPage(ViewModel), "from=ComposeTemplateRow");
    }

    private void OpenFilePicker()
    {
        ShellNavigation.NavigateTo(this, SendEmailComposeMultiSelectPickerPage.ForFiles(ViewModel), "from=ComposeChooseFiles");
    }

    private void OpenFragmentsPicker()
    {
        var owner = Window.GetWindow(this);
        var dialog = new SendEmailComposeFragmentsPickerDialog(ViewModel.Session)
        {
            Owner = owner,
        };
        if (dialog.ShowDialog() == true)
        {
            ViewModel.RefreshFromSession();
            ViewModel.SchedulePreviewRefresh();
        }
    }

    private void OpenSpacePicker()
    {
        ShellNavigation.NavigateTo(this, SendEmailComposeMultiSelectPickerPage.ForSpaces(ViewModel), "from=ComposeChooseSpaces");
    }

    private async Task OpenSendDialogAsync()
    {
        var owner = Window.GetWindow(this);
        bool scheduleEnabled = false;
        try
        {
            // If the team capabilities cannot be loaded, scheduling stays unavailable.
            var caps = await App.GetService<ITeamCapabilitiesService>().GetAsync();
            scheduleEnabled = caps.ScheduleEmailsEnabled;
        }
        catch { /* leave scheduleEnabled = false */ }
        // Refresh the list-merge preview before the dialog opens.
        await ViewModel.RefreshListMergePreviewAsync();
        var dialog = new SendEmailComposeSendDialog(ViewModel.Session, scheduleEnabled)
        {
            Owner = owner,
        };
        // A send happens only when the dialog was accepted and produced a request. Cancelling, or
        // accepting with no request, sends nothing.
        if (dialog.ShowDialog() == true && dialog.BuiltRequest is not null)
        {
            await ViewModel.ExecuteSendAsync(dialog.BuiltRequest);
        }
    }

    private void ShowPreview()
    {
        var owner = Window.GetWindow(this);
        var dialog = new SendEmailComposePreviewDialog(ViewModel.FullPreview)
        {
            Owner = owner,
        };
        // Shown modeless, so the user can keep editing with the preview open. It holds the preview
        // state passed in when it opened.
        dialog.Show();
    }
}
