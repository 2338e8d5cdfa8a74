/*
 * Hosts one presentation in a viewer window. It builds the view that matches the view model's
 * content type, runs the window's toolbar commands, and acts as the web-server delegate through
 * which an HTML presentation asks for native actions. Most host-dependent steps check for a null
 * host and then skip their alert or do nothing, so AttachHost is expected to run first. A PDF or
 * video overlay sits over the content, one at a time. Closing an overlay brings back the content
 * and, for a video, also restores the view model's file and answers the page's pending callback.
 * Replies to the page are string-keyed dictionaries whose "status" entry gives the outcome.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommunityToolkit.Mvvm.Messaging;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Models;
using ZaltaNix.Platform;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using ZaltaNix.Views.ContactScanner;
using ZaltaNix.Views.Content.Viewer.Image;
using ZaltaNix.Views.Content.Viewer.Office;
using ZaltaNix.Views.Content.Viewer.Pdf;
using ZaltaNix.Views.Content.Viewer.Video;
using ZaltaNix.Views.Content.Viewer.Web;
using ZaltaNix.Views.CRM;
using ZaltaNix.Views.Messaging;
using ZaltaNix.Views.Settings;

namespace ZaltaNix.Views.Content;

/// <summary>
/// Shows the view the view model picks for the open presentation, carries out the window's
/// toolbar actions, and answers an HTML presentation's calls into the native shell.
/// </summary>
public sealed partial class PresentationViewerPage : Page, IPresentationWebServerDelegate
{
    private readonly ISessionTrackingService _sessionTracking;
    private PresentationViewerWindow? _host;
    private WebPresentationView? _webView;
    /// <summary>
    /// Set while a page-requested video overlay is up. DismissOverlay calls it once with the
    /// outcome and then clears it.
    /// </summary>
    private Action<Dictionary<string, object>>? _videoCompletion;
    /// <summary>
    /// Holds the presentation's own local file while the view model points at the overlay video,
    /// and is put back when the overlay closes.
    /// </summary>
    private string? _localFileBeforeVideo;

    public PresentationViewerViewModel ViewModel { get; }

    public PresentationViewerPage()
    {
        ViewModel = App.GetService<PresentationViewerViewModel>();
        _sessionTracking = App.GetService<ISessionTrackingService>();
        InitializeComponent();
        DataContext = ViewModel;
        // Registering as the delegate routes the HTML presentation's native calls to the
        // ServerDidRequest methods below.
        ViewModel.WebServerDelegate = this;
        // Only ContentType changes refresh the loading, download and error panels. Building the
        // actual view waits for ShowContent.
        ViewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(PresentationViewerViewModel.ContentType))
                ShowState();
        };
    }

    public void AttachHost(PresentationViewerWindow host)
    {
        _host = host;
        // The local server publishes a page's "openpdf" call app-wide; only the viewer the user is
        // working in shows it.
        WeakReferenceMessenger.Default.Register<OpenPdfFileMessage>(this, (_, message) =>
        {
            // The message reaches every registered viewer, so a viewer whose presentation is not
            // on the local server, or whose window is not active, ignores it.
            if (ViewModel.IsLocalWebServer && host.IsActive)
                ServerDidRequestOpenPdf(message.Path);
        });
        // On close the page drops its messenger registration, closes any overlay (a pending video
        // call is answered with "closed"), and then awaits the view model's shutdown.
        host.Closed += async (_, _) =>
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
            DismissOverlay();
            await ViewModel.OnClosingAsync();
        };
    }

    public async Task InitializeAsync(int presentationId)
    {
        await ViewModel.InitializeAsync(presentationId);
        // ShowContent runs only after the view model has finished loading, so the content type and
        // Office state it reads are final. The host's toolbar is then synced to the loaded
        // presentation.
        ShowContent();
        _host?.SyncActions(ViewModel.CurrentPresentation);
    }

    /// <summary>Playlist step: stops the previous item's server and loads the next item here.</summary>
    public async Task ReloadPresentationAsync(int presentationId)
    {
        // The current item is torn down first: the overlay is closed, the view and web view
        // reference are dropped, and the view model's closing work is awaited before the next id
        // loads.
        DismissOverlay();
        ContentHost.Content = null;
        _webView = null;
        await ViewModel.OnClosingAsync();
        // The gate is armed before loading and completed in finally, so it is released even when
        // loading or the Office prompt throws.
        ViewModel.ArmOfficePromptGate();
        try
        {
            await InitializeAsync(presentationId);
            await PromptOpenInOfficeIfNeededAsync();
        }
        finally
        {
            ViewModel.CompleteOfficePromptGate();
        }
    }

    private void ShowState()
    {
        var type = ViewModel.ContentType;
        // Loading and Downloading both show the loading panel, and only Downloading shows the bar.
        // Error and Unsupported show the error text, and every other type hides all three.
        LoadingPanel.Visibility = type is ViewerContentType.Loading or ViewerContentType.Downloading
            ? Visibility.Visible
            : Visibility.Collapsed;
        DownloadBar.Visibility = type == ViewerContentType.Downloading ? Visibility.Visible : Visibility.Collapsed;
        ErrorText.Visibility = type is ViewerContentType.Error or ViewerContentType.Unsupported
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>Builds the view once loading has finished, when the Office state is also known.</summary>
    private void ShowContent()
    {
        ShowState();
        // Reset so that a reload request cannot reach a web view left over from an earlier HTML
        // item.
        _webView = null;
        UIElement? view = null;
        // Types without a case (for example Loading, Error or Unsupported) leave view null, which
        // empties the content host.
        switch (ViewModel.ContentType)
        {
            case ViewerContentType.Pdf:
                var pdf = new PdfPresentationView(ViewModel, _sessionTracking);
                pdf.Failed += OnViewFailed;
                view = pdf;
                break;
            case ViewerContentType.Html:
                // Links are routed only for the local server; an external-URL presentation is a
                // remote site itself and browses freely.
                _webView = new WebPresentationView(ViewModel)
                {
                    TryHandleNavigation = ViewModel.IsLocalWebServer ? HandleNavigation : null,
                };
                view = _webView;
                break;
            case ViewerContentType.Video:
                var video = new VideoPresentationView(ViewModel, _sessionTracking);
                video.Failed += OnViewFailed;
                view = video;
                break;
            case ViewerContentType.Image:
                var image = new ImagePresentationView(ViewModel.LocalFilePath!);
                image.Failed += OnViewFailed;
                view = image;
                break;
            case ViewerContentType.Office:
                // When the native app can open the file, the Office prompt offers it instead of
                // launching it straight away.
                view = new OfficePresentationView(ViewModel.LocalFilePath!, autoLaunch: !ViewModel.CanOpenInOfficeApp);
                break;
        }

        ContentHost.Content = view;
    }

    private void OnViewFailed(object? sender, string message)
    {
        // A view that reports failure is removed and its message goes to the view model. The error
        // text is also made visible here directly.
        ContentHost.Content = null;
        ViewModel.SetError(message);
        ErrorText.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Returns true only when a PDF overlay was open and has now been closed, telling the caller
    /// whether the request was used up.
    /// </summary>
    public bool TryDismissPdfOverlay()
    {
        if (OverlayHost.Content is not InPresentationPdfView)
            return false;

        DismissOverlay();
        return true;
    }

    private void ShowOverlay(UIElement view)
    {
        DismissOverlay();
        OverlayHost.Content = view;
        OverlayPanel.Visibility = Visibility.Visible;
        // The web view is a native window that would draw over the overlay, so it is hidden.
        ContentHost.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Returns at once when nothing is shown. Otherwise it brings back the content view and, for a
    /// video overlay, resets the view model's file before sending the page one reply with the given
    /// status ("closed" by default, "failed" from the video's Failed handler).
    /// </summary>
    private void DismissOverlay(string videoStatus = "closed")
    {
        if (OverlayHost.Content is null)
            return;

        OverlayHost.Content = null;
        OverlayPanel.Visibility = Visibility.Collapsed;
        ContentHost.Visibility = Visibility.Visible;
        if (_videoCompletion is { } completion)
        {
            // Cleared before the callback runs, so a dismiss triggered from inside the callback
            // finds nothing left to answer.
            _videoCompletion = null;
            ViewModel.LocalFilePath = _localFileBeforeVideo;
            completion(Status(videoStatus));
        }
    }

    private void CloseOverlay_Click(object sender, RoutedEventArgs e) => DismissOverlay();

    // ─────────── Toolbar actions of PresentationViewerWindow ───────────

    public async Task PromptOpenInOfficeIfNeededAsync()
    {
        // No prompt appears without a host, when the file cannot go to an Office app, or when no
        // app is known.
        if (_host is null || !ViewModel.CanOpenInOfficeApp || ViewModel.CurrentOfficeApp is not { } app)
            return;

        if (await _host.ConfirmOpenInOfficeAsync(app))
            await OpenInOfficeAppAsync();
    }

    public async Task OpenInOfficeAppAsync()
    {
        // An alert is shown only when opening fails and a host exists.
        if (!ViewModel.TryOpenInOfficeApp() && _host is not null)
            await _host.AlertAsync($"Open in {ViewModel.OfficeAppName}", $"Could not open the file in {ViewModel.OfficeAppName}.");
    }

    public async Task ToggleBookmarkAsync()
    {
        if (ViewModel.CurrentPresentation is not { } presentation)
            return;

        // The toggle's false result triggers the alert, and the bookmark icon is synced whether or
        // not the toggle succeeded.
        if (!await App.GetService<PresentationDataService>().ToggleBookmarkAsync(presentation) && _host is not null)
            await _host.AlertAsync("Favorites", "Failed to bookmark presentation. Please try again.");
        _host?.SyncBookmarkIcon();
    }

    public async Task ShareAsync(FrameworkElement anchor)
    {
        if (ViewModel.CurrentPresentation is not { } presentation)
            return;

        var menu = await PresentationShareHelper.BuildShareMenuAsync(presentation, _host);
        // An empty menu means there is nothing to share, so it is not opened.
        if (menu.Items.Count == 0)
            return;

        menu.PlacementTarget = anchor;
        menu.Placement = PlacementMode.Bottom;
        menu.IsOpen = true;
    }

    public void OpenCrmPicker()
    {
        // Opens modally, and the outcome is not read here, unlike the page-requested picker below.
        new CrmCustomerPickerDialog(ViewModel.ActiveSessionId) { Owner = _host }.ShowDialog();
    }

    public async Task OpenAnotherAsync()
    {
        var presentations = await App.GetService<PresentationDataService>().GetAllPresentationsAsync();
        var picker = new PresentationPickerDialog(presentations.Select(p => (p.Id, p.Name)).ToList()) { Owner = _host };
        // Opening happens only when the dialog returns true and an id was picked; the open service
        // then opens or downloads it.
        if (picker.ShowDialog() == true && picker.SelectedId is { } id)
            await App.GetService<PresentationOpenService>().OpenOrDownloadAsync(id, _host);
    }

    // ─────────── Calls from an HTML presentation (IPresentationWebServerDelegate) ───────────

    public void ServerDidRequestDismiss() => _host?.Close();

    public void ServerDidRequestShowToolbar()
    {
        // The viewer window never hides its toolbar, so there is nothing to bring back.
    }

    public void ServerDidRequestOpenCustomerPicker(Action<Dictionary<string, object>> completion)
    {
        var picker = new CrmCustomerPickerDialog(ViewModel.ActiveSessionId) { Owner = _host };
        picker.ShowDialog();
        // Any outcome other than Selected or Skip, including closing the picker, is reported as
        // "cancelled".
        completion(Status(picker.Outcome switch
        {
            CustomerPickerOutcome.Selected => "selected",
            CustomerPickerOutcome.Skip => "skipped",
            _ => "cancelled",
        }));
    }

    public void ServerDidRequestOpenVideo(string path, Dictionary<string, object> options, Action<Dictionary<string, object>> completion)
    {
        // When the path does not resolve to a package file (or no presentation is loaded), the
        // page gets "failed" with "not_found" and no overlay opens.
        if (!TryResolvePackageFile(path, out var fullPath))
        {
            completion(new Dictionary<string, object> { ["status"] = "failed", ["error"] = "not_found" });
            return;
        }

        // Any earlier overlay is dismissed before the path is saved. An earlier video's restore
        // therefore happens first, and the saved path is the presentation's own file.
        DismissOverlay();
        // The video view plays the view model's local file, so it points there while the overlay
        // is up and goes back when the overlay closes.
        _localFileBeforeVideo = ViewModel.LocalFilePath;
        ViewModel.LocalFilePath = fullPath;
        var video = new VideoPresentationView(ViewModel, _sessionTracking);
        // A playback failure closes the overlay and replies "failed" instead of "closed".
        video.Failed += (_, _) => DismissOverlay("failed");
        ShowOverlay(video);
        _videoCompletion = completion;
    }

    /// <summary>
    /// Because this is async void, the catch turns any exception from the scan into a "failed"
    /// reply carrying the exception's message.
    /// </summary>
    public async void ServerDidRequestOpenBadgeScanner(int eventId, Action<Dictionary<string, object>> completion)
    {
        try
        {
            completion(await ScanBadgeAsync(eventId));
        }
        catch (Exception ex)
        {
            completion(new Dictionary<string, object> { ["status"] = "failed", ["error"] = ex.Message });
        }
    }

    private async Task<Dictionary<string, object>> ScanBadgeAsync(int eventId)
    {
        var capture = new ProfilePhotoCaptureWindow { Owner = _host, Title = "Scan badge" };
        // A cancelled capture, or one without image bytes, ends with "cancelled".
        if (capture.ShowDialog() != true || capture.JpegBytes is not { } jpeg)
            return Status("cancelled");

        var leads = App.GetService<LeadCaptureOrchestrator>();
        var events = await App.GetService<EventDataService>().GetEventsAsync();
        // An event id not in the list gives a null provider, which is passed on unchanged to the
        // still analysis.
        var provider = events.FirstOrDefault(e => e.Id == eventId)?.Provider;
        var still = await leads.AnalyzeStillAsync(jpeg, provider);

        if (still.Path == LeadCapturePath.ProviderBadge)
        {
            var kind = LeadCaptureOrchestrator.GetValidationKind(provider);
            // Stays empty when the provider needs no check, so the submit then gets empty strings
            // for both the check and the last name.
            var check = string.Empty;
            if (kind != ProviderValidationKind.None)
            {
                var firstLetter = kind == ProviderValidationKind.FirstLetterOfLastName;
                check = await AppDialogs.ShowPromptOnHostAsync(
                    _host!.ViewerDialogHost,
                    "Verify badge",
                    firstLetter ? "Enter the first letter of the attendee's last name." : "Enter the attendee's last name.",
                    firstLetter ? 1 : 100);
                // A null answer from the prompt ends the scan with "cancelled".
                if (check is null)
                    return Status("cancelled");
            }

            // The check is sent as the last name only for LastName validation. For example,
            // "Smith" under LastName sends check "Smith" and last name "Smith"; "S" under
            // FirstLetterOfLastName sends "S" and "".
            var lastName = kind == ProviderValidationKind.LastName ? check : string.Empty;
            // Success returns an attendee object whose null name, company and email fields become
            // empty strings. Both failure kinds pass their message on, and any other result
            // becomes a bare "failed".
            return await leads.SubmitProviderBadgeAsync(eventId, still.BadgeCode!, check, lastName) switch
            {
                ProviderScanResult.Success success => new Dictionary<string, object>
                {
                    ["status"] = "success",
                    ["attendee"] = new
                    {
                        id = success.Attendee.Id,
                        eventId = success.Attendee.EventId,
                        firstName = success.Attendee.FirstName ?? "",
                        lastName = success.Attendee.LastName ?? "",
                        company = success.Attendee.Company ?? "",
                        email = success.Attendee.Email ?? "",
                    },
                },
                ProviderScanResult.ValidationFailed invalid => new Dictionary<string, object> { ["status"] = "failed", ["error"] = invalid.Message },
                ProviderScanResult.Failed failed => new Dictionary<string, object> { ["status"] = "failed", ["error"] = failed.Message },
                _ => Status("failed"),
            };
        }

        // No badge code, or an event without a provider: the still goes to the Contact Scanner and
        // its review, as in the capture page.
        if (await leads.IdentifyViaContactScannerAsync(jpeg) is not ContactScannerIdentifyResult.Ready ready)
            return Status("failed");

        var review = new ContactScannerReviewDialog(ready.Entity, eventId) { Owner = _host };
        // Closing the review without a saved entity ends with "cancelled"; a save returns the new
        // contact's id.
        if (review.ShowDialog() != true || review.SavedEntity is not { } saved)
            return Status("cancelled");

        return new Dictionary<string, object> { ["status"] = "success", ["scannedContactId"] = saved.Id };
    }

    public async void ServerDidRequestOpenPresentation(int id)
    {
        // Fire-and-forget from the page: the open service opens the presentation or downloads it
        // first.
        await App.GetService<PresentationOpenService>().OpenOrDownloadAsync(id, _host);
    }

    public async void ServerDidRequestOpenPresentationByName(string name)
    {
        var presentations = await App.GetService<PresentationDataService>().GetAllPresentationsAsync();
        // Names are compared with ==, which is exact and case-sensitive, and the first match wins
        // if names repeat.
        if (presentations.FirstOrDefault(p => p.Name == name) is { } presentation)
            await App.GetService<PresentationOpenService>().OpenOrDownloadAsync(presentation, _host);
        else if (_host is not null)
            await _host.AlertAsync(Strings.Content_DeepLink_OpenTitle, $"Presentation \"{name}\" was not found. Sync content and try again.");
    }

    public async void ServerDidRequestOpenPresentationPicker() => await OpenAnotherAsync();

    /// <summary>
    /// Passes the absolute URL to the system's default handler through the shell.
    /// </summary>
    public void ServerDidRequestOpenSafari(Uri url) => OpenWithShell(url.AbsoluteUri);

    /// <summary>
    /// Does nothing unless the current content is HTML, because _webView is null otherwise.
    /// </summary>
    public void ServerDidRequestReloadWebView() => _webView?.Reload();

    public async void ServerDidRequestOpenPdf(string uri)
    {
        // A null path means ResolvePdfAsync has already alerted, so nothing more is shown here.
        var path = await ResolvePdfAsync(uri);
        if (path is null)
            return;

        var pdf = new InPresentationPdfView(path);
        // A PDF that fails to render closes the overlay first and then alerts with the view's
        // message.
        pdf.Failed += async (_, message) =>
        {
            DismissOverlay();
            if (_host is not null)
                await _host.AlertAsync(Strings.Viewer_Pdf_FileNotFound_Title, message);
        };
        ShowOverlay(pdf);
    }

    /// <summary>
    /// A remote PDF is downloaded to a temporary file; anything else must be a file of this
    /// presentation's package.
    /// </summary>
    private async Task<string?> ResolvePdfAsync(string uri)
    {
        // Only absolute http or https URLs outside the local server's origin are downloaded.
        // Local-server URLs, file URIs and relative paths fall through to the package lookup.
        if (Uri.TryCreate(uri, UriKind.Absolute, out var url)
            && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps)
            && !WebPresentationNavigationPolicy.IsLocalOrigin(ViewModel.LocalServerUrl, url.AbsoluteUri))
        {
            try
            {
                var bytes = await App.GetService<IHttpClientFactory>().CreateClient("download").GetByteArrayAsync(url);
                // A new GUID name for each download keeps repeated opens from writing to the same
                // temp file.
                var tempPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.pdf");
                await File.WriteAllBytesAsync(tempPath, bytes);
                return tempPath;
            }
            catch
            {
                // Any failure, whether in the download or the file write, gives one
                // download-failed alert and no overlay.
                if (_host is not null)
                    await _host.AlertAsync(Strings.Viewer_Pdf_FileNotFound_Title, Strings.Viewer_Pdf_DownloadFailed);
                return null;
            }
        }

        if (TryResolvePackageFile(uri, out var fullPath))
            return fullPath;

        if (_host is not null)
            await _host.AlertAsync(Strings.Viewer_Pdf_FileNotFound_Title, Strings.Viewer_Pdf_FileNotFound);
        return null;
    }

    /// <summary>Resolves a relative path, file URI or local-server URL to a file of this package.</summary>
    private bool TryResolvePackageFile(string pathOrUri, out string fullPath)
    {
        // The out value is the empty string on the early false return when no presentation is
        // loaded.
        fullPath = string.Empty;
        if (ViewModel.CurrentPresentation is not { } presentation)
            return false;

        var root = App.GetService<IPresentationDownloadService>().GetPresentationDirectory(presentation.Code, presentation.Id);
        // Absolute URIs are resolved as navigation against the local server URL; anything else is
        // treated as a path relative to the package root.
        return Uri.TryCreate(pathOrUri, UriKind.Absolute, out var url)
            ? PresentationPackPath.TryResolveNavigation(root, ViewModel.LocalServerUrl, url, out fullPath)
            : PresentationPackPath.TryResolve(root, pathOrUri, out fullPath);
    }

    /// <summary>Link routing for the web view: true lets the web view load the target itself.</summary>
    private bool HandleNavigation(Uri url)
    {
        // A new policy is built for each link from the current server URL. Each routed kind
        // returns false so the web view stays put, and only the default case lets it load the
        // target.
        switch (new WebPresentationNavigationPolicy(ViewModel.LocalServerUrl).Decision(url))
        {
            case WebPresentationNavigationKind.OpenDeviceScheme:
                OpenWithShell(url.AbsoluteUri);
                return false;
            case WebPresentationNavigationKind.OpenPdf:
                ServerDidRequestOpenPdf(url.AbsoluteUri);
                return false;
            case WebPresentationNavigationKind.OpenBrowser:
                // The task is discarded: false goes back to the web view at once, and the confirm
                // dialog finishes afterwards.
                _ = ConfirmAndOpenInBrowserAsync(url);
                return false;
            default:
                return true;
        }
    }

    private async Task ConfirmAndOpenInBrowserAsync(Uri url)
    {
        if (_host is null)
            return;

        // Only the message text depends on connectivity; after confirmation the link opens either
        // way.
        var message = App.GetService<IConnectivityService>().IsConnected
            ? Strings.Viewer_ExternalLink_Online
            : Strings.Viewer_ExternalLink_Offline;
        if (await _host.ConfirmExternalLinkAsync(message))
            ServerDidRequestOpenSafari(url);
    }

    private void OpenWithShell(string target)
    {
        try
        {
            // UseShellExecute hands the URL or device scheme to the handler Windows has registered
            // for it, instead of starting it as an executable.
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // The alert task is not awaited, so OpenWithShell returns while the message is still
            // showing.
            _ = _host?.AlertAsync("Open link", $"Could not open the link:\n{ex.Message}");
        }
    }

    /// <summary>
    /// Builds the minimal reply with a single status key, for example { "status": "cancelled" }.
    /// </summary>
    private static Dictionary<string, object> Status(string status) => new() { ["status"] = status };
}
