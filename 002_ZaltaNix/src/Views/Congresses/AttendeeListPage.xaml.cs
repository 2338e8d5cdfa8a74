/*
 * Hosts one congress in three segments (attendees, insights, form responses) over
 * AttendeeListViewModel, and turns buttons, list gestures and a picked image into attendee
 * actions. InitializeAsync sets the header and decides which capture buttons show, then starts the
 * view model load. OnLoaded subscribes to view model changes, which drive the segment buttons, the
 * sort label and insight rebinding. Scanning turns the image into JPEG on a worker thread and lets
 * LeadCaptureOrchestrator choose between the provider-badge path and the Contact Scanner path,
 * with a progress overlay and the scan button disabled until the scan ends. Attendee pages open
 * through CongressesSplitNavigation.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Congresses;

/// <summary>
/// One congress: its attendees (search, sort, open, delete), the insights charts and the form
/// responses, plus the lead-capture entry points: add an attendee by hand, or scan a badge or
/// card image (provider badge through <see cref="LeadCaptureOrchestrator"/>, otherwise the
/// Contact Scanner prefilling the attendee form).
/// </summary>
public partial class AttendeeListPage : Page
{
    public AttendeeListViewModel ViewModel { get; }

    public AttendeeListPage()
    {
        InitializeComponent();
        ViewModel = App.GetService<AttendeeListViewModel>();
        DataContext = ViewModel;
        // The insights panel can ask to open an attendee, and that request takes the same
        // OpenAttendee path as the list.
        InsightsPanel.OpenAttendee += OpenAttendee;
        Loaded += OnLoaded;
        // Unloading drops the subscription, so a page that is off screen stops updating its
        // chrome; OnLoaded adds the subscription back.
        Unloaded += (_, _) => ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
    }

    public Task InitializeAsync(EventEntity ev)
    {
        HeaderPanel.DataContext = ev;
        // Capture stays off once a congress is over, and badge scanning follows the team's
        // events-and-scanner switch.
        var canCapture = !ev.IsInPast();
        AddButton.Visibility = canCapture ? Visibility.Visible : Visibility.Collapsed;
        // Scanning needs both a congress that is not in the past and CanScanBadges; adding by hand
        // needs only the first.
        ScanButton.Visibility = canCapture && App.GetService<ISettingsService>().CanScanBadges
            ? Visibility.Visible
            : Visibility.Collapsed;
        // The load starts before UpdateChrome, and its task is returned without being awaited
        // here, so the segment and sort chrome are correct while the attendees are still loading.
        var load = ViewModel.InitializeAsync(ev);
        UpdateChrome();
        return load;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen(ScreenNames.Congresses);
        // Loaded comes again when a pushed attendee page is popped, so the handler is re-added once.
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        // A returning page may have missed segment or sort changes while it was unsubscribed, so
        // the chrome is refreshed here as well.
        UpdateChrome();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(AttendeeListViewModel.SelectedSegment):
            case nameof(AttendeeListViewModel.CurrentSortField):
                UpdateChrome();
                break;
            // An InsightsEpoch change rebinds the charts only while Insights is the selected
            // segment. In the other segments nothing happens, and the next Insights click binds
            // the charts anyway.
            case nameof(AttendeeListViewModel.InsightsEpoch):
                if (ViewModel.SelectedSegment == EventListSegment.Insights)
                    _ = BindInsightsAsync();
                break;
        }
    }

    private void UpdateChrome()
    {
        SetSegmentAppearance(AttendeesSegment, EventListSegment.Attendees);
        SetSegmentAppearance(InsightsSegment, EventListSegment.Insights);
        SetSegmentAppearance(ResponsesSegment, EventListSegment.Responses);
        // The label comes from the view model, so a change to CurrentSortField reaches the button
        // through the property-change handler.
        SortButton.Content = $"Sort: {ViewModel.SortLabel}";
    }

    /// <summary>
    /// The selected segment's button is Primary and the other two are Secondary, which makes the
    /// three buttons behave as a tab strip.
    /// </summary>
    private void SetSegmentAppearance(Wpf.Ui.Controls.Button button, EventListSegment segment) =>
        button.Appearance = ViewModel.SelectedSegment == segment ? ControlAppearance.Primary : ControlAppearance.Secondary;

    private void AttendeesSegment_Click(object sender, RoutedEventArgs e) =>
        ViewModel.SelectedSegment = EventListSegment.Attendees;

    private async void InsightsSegment_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SelectedSegment = EventListSegment.Insights;
        await BindInsightsAsync();
    }

    private async void ResponsesSegment_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SelectedSegment = EventListSegment.Responses;
        // A cancelled bind is swallowed so it does not escape this async void handler; any other
        // exception still propagates.
        try
        {
            await ResponsesPanel.BindAsync(ViewModel.Event);
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task BindInsightsAsync()
    {
        var attendees = await ViewModel.LoadAllForInsightsAsync();
        InsightsPanel.Bind(ViewModel.Event, attendees);
    }

    /// <summary>
    /// The sort is a two-way toggle: "slug" becomes "createdAt", and any other value, including
    /// "createdAt", becomes "slug".
    /// </summary>
    private void Sort_Click(object sender, RoutedEventArgs e) =>
        ViewModel.CurrentSortField = ViewModel.CurrentSortField == "slug" ? "createdAt" : "slug";

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        ViewModel.SearchText = SearchBox.Text;
        // Every keystroke copies the box text into the view model and runs SearchCommand straight
        // away.
        ViewModel.SearchCommand.Execute(null);
    }

    private void AttendeeList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // The attendee comes from the DataContext of the clicked element, so a click on any
        // element inside a row opens that row. A click that lands where the DataContext is not an
        // AttendeeEntity does nothing.
        if ((e.OriginalSource as FrameworkElement)?.DataContext is AttendeeEntity attendee)
            OpenAttendee(attendee);
    }

    private void AttendeeList_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && AttendeeList.SelectedItem is AttendeeEntity attendee)
            OpenAttendee(attendee);
    }

    private void OpenAttendee_Click(object sender, RoutedEventArgs e)
    {
        if (AttendeeList.SelectedItem is AttendeeEntity attendee)
            OpenAttendee(attendee);
    }

    /// <summary>
    /// The route string records the congress id, the attendee id and the page it came from. The
    /// detail page also gets the congress so that its edit and qualification actions work.
    /// </summary>
    private void OpenAttendee(AttendeeEntity attendee) =>
        CongressesSplitNavigation.PushOrNavigate(
            this,
            new AttendeeDetailPage(attendee, ViewModel.Event),
            $"eventId={ViewModel.Event.Id};attendeeId={attendee.Id};from=AttendeeList");

    private async void DeleteAttendee_Click(object sender, RoutedEventArgs e)
    {
        // With nothing selected there is nothing to delete, and the confirmation is asked before
        // the view model deletes anything.
        if (AttendeeList.SelectedItem is not AttendeeEntity attendee)
            return;
        if (!await App.GetService<IAppDialogs>().ConfirmDeleteAttendeeAsync())
            return;
        await ViewModel.DeleteAttendeeAsync(attendee);
    }

    private void AddAttendee_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AttendeeFormDialog(ViewModel.Event) { Owner = Window.GetWindow(this) };
        // Only a dialog that returns true reloads the list, and the reload is not awaited.
        if (dialog.ShowDialog() == true)
            _ = ViewModel.LoadAttendeesAsync();
    }

    private async void ScanAttendee_Click(object sender, RoutedEventArgs e)
    {
        var picker = new OpenFileDialog
        {
            Title = "Choose a badge or business card image",
            Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.webp|All files|*.*",
            CheckFileExists = true,
            Multiselect = false
        };
        // Cancelling the picker ends the handler before the button is disabled or the overlay is
        // shown.
        if (picker.ShowDialog(Window.GetWindow(this)) != true)
            return;

        var ev = ViewModel.Event;
        var dialogs = App.GetService<IAppDialogs>();
        // The button stays disabled for the whole scan so a second click cannot start a parallel
        // scan. The finally block re-enables it and hides the overlay on every path.
        ScanButton.IsEnabled = false;
        ShowScanProgress("Reading badge…");
        try
        {
            var path = picker.FileName;
            // Decoding and JPEG re-encoding run on a worker thread with the helper's default
            // maximum edge and quality, which keeps the UI responsive.
            var jpeg = await Task.Run(() => ImageJpegHelper.LoadAsJpeg(path, ImageJpegHelper.DefaultMaxEdge, ImageJpegHelper.DefaultQuality));
            var orchestrator = App.GetService<LeadCaptureOrchestrator>();
            var analysis = await orchestrator.AnalyzeStillAsync(jpeg, ev.Provider);
            // A provider badge goes to the provider with its decoded code, which is expected to be
            // set on this path. Every other result falls back to identifying the person from the
            // image.
            if (analysis.Path == LeadCapturePath.ProviderBadge)
                await SubmitBadgeAsync(orchestrator, dialogs, ev, analysis.BadgeCode!);
            else
                await IdentifyAndAddAsync(orchestrator, dialogs, ev, jpeg);
        }
        catch (Exception ex)
        {
            // The overlay is hidden before the alert so it does not sit over the message; the
            // finally block then hides it again, which changes nothing.
            ShowScanProgress(null);
            await dialogs.AlertAsync("Scan Attendee", $"Could not read the image: {ex.Message}");
        }
        finally
        {
            ShowScanProgress(null);
            ScanButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Sends the decoded badge to the congress's provider. Providers that validate the last name
    /// (or its first letter) get it typed in first.
    /// </summary>
    private async Task SubmitBadgeAsync(LeadCaptureOrchestrator orchestrator, IAppDialogs dialogs, EventEntity ev, string badgeCode)
    {
        // Both values stay empty when the provider needs no validation, and they are sent that
        // way.
        var check = string.Empty;
        var lastName = string.Empty;
        var kind = LeadCaptureOrchestrator.GetValidationKind(ev.Provider);
        if (kind != ProviderValidationKind.None)
        {
            ShowScanProgress(null);
            // The overlay is hidden while the prompt is open. A null or blank answer abandons the
            // scan without sending the badge.
            var typed = await dialogs.PromptAsync("Verify badge", "Enter the attendee's last name.", 100, "Continue");
            if (string.IsNullOrWhiteSpace(typed))
                return;
            lastName = typed.Trim();
            // For first-letter providers only the upper-cased first letter is checked, so "smith"
            // gives "S"; other providers get the trimmed name. The full last name is passed in
            // both cases.
            check = kind == ProviderValidationKind.FirstLetterOfLastName
                ? lastName[..1].ToUpperInvariant()
                : lastName;
        }

        ShowScanProgress("Looking up badge…");
        var result = await orchestrator.SubmitProviderBadgeAsync(ev.Id, badgeCode, check, lastName);
        ShowScanProgress(null);
        switch (result)
        {
            case ProviderScanResult.Success success:
                // The list reload starts without being awaited, and navigation goes ahead at once.
                _ = ViewModel.LoadAttendeesAsync();
                // A congress with a form goes straight to qualification; the form page removes the
                // scanned attendee again if it is left with required questions open.
                Page next = ViewModel.HasFormResponses
                    ? new AttendeeFormPage(ev, success.Attendee, isFromScan: true)
                    : new AttendeeDetailPage(success.Attendee, ev);
                CongressesSplitNavigation.PushOrNavigate(this, next, $"eventId={ev.Id};attendeeId={success.Attendee.Id};from=BadgeScan");
                break;
            // A validation failure and any other failure both show the message they carry, in the
            // same alert.
            case ProviderScanResult.ValidationFailed failed:
                await dialogs.AlertAsync("Scan Attendee", failed.Message);
                break;
            case ProviderScanResult.Failed failed:
                await dialogs.AlertAsync("Scan Attendee", failed.Message);
                break;
        }
    }

    /// <summary>
    /// No badge code or no provider: the image goes to the Contact Scanner and the attendee form
    /// opens prefilled from what it found.
    /// </summary>
    private async Task IdentifyAndAddAsync(LeadCaptureOrchestrator orchestrator, IAppDialogs dialogs, EventEntity ev, byte[] jpeg)
    {
        // Progress<T> captures the UI context it is created on, so status reports from the scanner
        // update the overlay on the UI thread, shortened by FormatProgressShort.
        var progress = new Progress<string>(status => ShowScanProgress(ContactScannerUiText.FormatProgressShort(status)));
        ShowScanProgress("Uploading…");
        var result = await orchestrator.IdentifyViaContactScannerAsync(jpeg, progress);
        ShowScanProgress(null);
        // Any result other than Ready ends the scan here: a Failed result shows its own message,
        // and any other result shows a generic one.
        if (result is not ContactScannerIdentifyResult.Ready ready)
        {
            await dialogs.AlertAsync("Scan Attendee", result is ContactScannerIdentifyResult.Failed failed
                ? failed.Message
                : "Could not identify this person from the image.");
            return;
        }

        // The form opens prefilled from the scanned entity and also carries that entity's id.
        var dialog = new AttendeeFormDialog(ev, prefillFrom: ready.Entity, scannedContactId: ready.Entity.Id)
        {
            Owner = Window.GetWindow(this)
        };
        if (dialog.ShowDialog() == true)
            _ = ViewModel.LoadAttendeesAsync();
    }

    private void ShowScanProgress(string? message)
    {
        ScanOverlay.Message = message;
        // A null message hides the overlay and any text shows it, so ShowScanProgress(null) is the
        // single way to clear it.
        ScanOverlay.Visibility = message is null ? Visibility.Collapsed : Visibility.Visible;
    }
}
