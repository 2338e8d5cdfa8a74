/*
 * Hosts a multi-select picker as a page tied to the compose view model that opened it. The
 * factories configure a files or spaces picker with the session's template and current selection.
 * The page subscribes to the picker's cancel and confirm requests, and confirming commits the
 * selection into the compose view model before closing. Closing first tries to go back in
 * navigation history. Otherwise it navigates to a new compose page built on the same view model,
 * so compose edits survive.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Email;

/// <summary>Multi-select picker as a child page; on Done/Cancel pops back to the parent compose
/// by tag so focus re-enters the correct compose instance.</summary>
public partial class SendEmailComposeMultiSelectPickerPage : Page
{
    private readonly SendEmailComposeViewModel _composeViewModel;
    /// <summary>
    /// Read by CloseEditor to choose the navigation tag when it has to build a new compose page.
    /// </summary>
    private bool _committed;
    /// <summary>
    /// Attachment from ListViewportCap.Attach, disposed on each load and unload so at most one is
    /// live.
    /// </summary>
    private IDisposable? _listViewport;

    public SendEmailComposeMultiSelectPickerViewModel ViewModel { get; }

    public SendEmailComposeMultiSelectPickerPage(SendEmailComposeViewModel composeViewModel, SendEmailComposeMultiSelectPickerViewModel pickerViewModel)
    {
        ArgumentNullException.ThrowIfNull(composeViewModel);
        ArgumentNullException.ThrowIfNull(pickerViewModel);
        _composeViewModel = composeViewModel;
        ViewModel = pickerViewModel;

        InitializeComponent();
        DataContext = ViewModel;
        AutomationProperties.SetAutomationId(this, ViewModel.RootAutomationId);

        // These subscriptions overlap those in OnLoaded, where remove-then-add keeps handlers from
        // stacking.
        ViewModel.RequestCancel += CloseEditor;
        ViewModel.RequestConfirm += OnConfirm;

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    // ---- Factories ----

    public static SendEmailComposeMultiSelectPickerPage ForFiles(SendEmailComposeViewModel compose)
    {
        var picker = App.GetService<SendEmailComposeFilesPickerViewModel>();
        picker.Configure(compose.Session.SelectedTemplateId, compose.Session.SelectedPresentations);
        return new SendEmailComposeMultiSelectPickerPage(compose, picker);
    }

    public static SendEmailComposeMultiSelectPickerPage ForSpaces(SendEmailComposeViewModel compose)
    {
        var picker = App.GetService<SendEmailComposeSpacesPickerViewModel>();
        picker.Configure(compose.Session.SelectedTemplateId, compose.Session.SelectedSpaces);
        return new SendEmailComposeMultiSelectPickerPage(compose, picker);
    }

    // ---- Handlers ----

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen("email");
        // The page can load more than once, so the previous attachment is released before a new
        // one is made.
        _listViewport?.Dispose();
        // The viewport cap reports the available width to the view model so the cards fit the page.
        _listViewport = ListViewportCap.Attach(this, PickerViewport, PickerGrid, ViewModel.UpdateLayoutForWidth);
        // Removing before adding leaves exactly one subscription per event, whether or not an
        // earlier one is still present.
        ViewModel.RequestCancel -= CloseEditor;
        ViewModel.RequestCancel += CloseEditor;
        ViewModel.RequestConfirm -= OnConfirm;
        ViewModel.RequestConfirm += OnConfirm;
        await ViewModel.InitializeAsync();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _listViewport?.Dispose();
        _listViewport = null;
        // Detached here so requests raised while the page is not shown do nothing; OnLoaded wires
        // them again.
        ViewModel.RequestCancel -= CloseEditor;
        ViewModel.RequestConfirm -= OnConfirm;
    }

    private void OnConfirm()
    {
        // Set before CloseEditor so a fallback navigation is tagged Done rather than Cancel.
        _committed = true;
        ViewModel.Commit(_composeViewModel);
        CloseEditor();
    }

    private void CloseEditor()
    {
        // Returns to the existing compose page when the history allows it, so focus lands in that
        // same instance.
        if (ShellNavigation.TryGoBack(this, nameof(SendEmailComposeMultiSelectPickerPage))) return;
        ShellNavigation.NavigateTo(
            this,
            new SendEmailComposePage(_composeViewModel),
            _committed ? "from=MultiSelectDone" : "from=MultiSelectCancel");
    }
}
