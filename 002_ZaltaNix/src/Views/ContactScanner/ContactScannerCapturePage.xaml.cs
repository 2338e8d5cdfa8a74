/*
 * Lets the user pick an image file, converts it to JPEG off the UI thread, shows a preview, and
 * sends the bytes to ContactScannerService to extract contact fields, then opens a review dialog.
 * The page switches between four panels by hand: idle, preview, processing and error. ResetToIdle
 * and ShowError are the two ways out of processing. A single CancellationTokenSource in _cts is
 * shared by a running scan, the Back button and Unloaded, so leaving the page cancels both the
 * service call and the pause after success. On completion the page calls onCompleted if one was
 * given, otherwise it uses shell navigation; on cancel it likewise calls onCancelled first.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using Button = Wpf.Ui.Controls.Button;

namespace ZaltaNix.Views.ContactScanner;

/// <summary>Upload a card/document image and extract contact fields; then show review.</summary>
public partial class ContactScannerCapturePage : Page
{
    private readonly ContactScannerService _service;
    private readonly int? _eventId;
    private readonly Action<int>? _onCompleted;
    private readonly Action? _onCancelled;
    /// <summary>
    /// Replaced on every scan, and cancelled by Back, by Unloaded and by a newer scan.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// JPEG bytes from the last chosen file. ResetToIdle clears them, so a new scan needs a fresh
    /// pick.
    /// </summary>
    private byte[]? _pendingJpeg;
    /// <summary>
    /// Holds the form returned by ToApiHint; a blank value means no language hint is sent.
    /// </summary>
    private string _language;
    private string? _lastError;

    public ContactScannerCapturePage(string? language = null, int? eventId = null, Action<int>? onCompleted = null, Action? onCancelled = null)
    {
        InitializeComponent();
        _service = App.GetService<ContactScannerService>();
        var settings = App.GetService<ISettingsService>();
        // An explicit language argument overrides the saved setting for this page only;
        // Language_Click later switches back to whatever the setting holds.
        _language = ContactScannerLanguages.ToApiHint(language ?? settings.ContactScannerLanguage);
        _eventId = eventId;
        _onCompleted = onCompleted;
        _onCancelled = onCancelled;

        Loaded += (_, _) => ScreenTracker.SetScreen("contact_scanner");
        // Cancelling here makes an in-flight IdentifyAsync or the 400 ms pause throw
        // OperationCanceledException, which UploadAndProcessAsync turns into ResetToIdle.
        Unloaded += (_, _) =>
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        };
    }

    private void Language_Click(object sender, RoutedEventArgs e)
    {
        var settings = App.GetService<ISettingsService>();
        ContactScannerLanguageDialog.ShowPicker(Window.GetWindow(this), settings);
        // Reads the setting back after the picker closes, whether or not it changed, so the next
        // scan uses it.
        _language = ContactScannerLanguages.ToApiHint(settings.ContactScannerLanguage);
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        // Cancels any running scan first; GoBack is tried only when no onCancelled callback was
        // supplied.
        _cts?.Cancel();
        if (_onCancelled is not null)
        {
            _onCancelled();
        }
        else if (NavigationService?.CanGoBack == true)
        {
            NavigationService.GoBack();
        }
    }

    private async void ChooseImage_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Choose contact image",
            Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.webp|All files|*.*",
            CheckFileExists = true,
            Multiselect = false
        };

        if (dialog.ShowDialog() != true)
            return;

        var path = dialog.FileName;
        try
        {
            // Decoding and re-encoding run on the thread pool. ConfigureAwait(true) resumes on the
            // UI thread because the next calls touch controls. Load errors reach the catch below,
            // while UploadAndProcessAsync catches its own failures.
            var bytes = await Task.Run(() => ImageJpegHelper.LoadAsJpeg(path, ImageJpegHelper.DefaultMaxEdge, ImageJpegHelper.DefaultQuality)).ConfigureAwait(true);
            _pendingJpeg = bytes;
            // The preview is decoded from the original file, not from the converted JPEG bytes.
            ShowPreview(path);
            await UploadAndProcessAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            ShowError($"Could not read image: {ex.Message}");
        }
    }

    private async Task UploadAndProcessAsync()
    {
        if (_pendingJpeg is null || _pendingJpeg.Length == 0)
        {
            ShowError("No image selected.");
            return;
        }

        // Cancels a scan still running from an earlier pick, so only the newest one drives the UI.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        IdlePanel.Visibility = Visibility.Collapsed;
        ErrorOverlay.Visibility = Visibility.Collapsed;
        PreviewPanel.Visibility = Visibility.Collapsed;
        ProcessingOverlay.Visibility = Visibility.Visible;
        ProcessingRing.Visibility = Visibility.Visible;
        SuccessIcon.Visibility = Visibility.Collapsed;
        ProcessingText.Text = "Uploading…";
        ProcessingHint.Text = "This may take a few seconds.";
        _lastError = null;

        // Created on the UI thread, so Progress<T> posts each status back to it and the text block
        // can be set directly.
        var progress = new Progress<string>(status => ProcessingText.Text = ContactScannerUiText.FormatProgressShort(status));
        try
        {
            // A blank language is sent as null rather than as an empty hint.
            var result = await _service.IdentifyAsync(_pendingJpeg, string.IsNullOrWhiteSpace(_language) ? null : _language, progress, ct);
            // Any result other than Ready is shown as an error; only Failed carries its own
            // message.
            if (result is not ContactScannerIdentifyResult.Ready ready)
            {
                ShowError(result is ContactScannerIdentifyResult.Failed failed
                    ? failed.Message
                    : "Could not identify this person from the image.");
                return;
            }

            var entity = ready.Entity;
            ProcessingRing.Visibility = Visibility.Collapsed;
            SuccessIcon.Visibility = Visibility.Visible;
            ProcessingText.Text = "Complete";
            ProcessingHint.Text = "Opening review…";
            // Brief pause so the Complete state is visible. It uses the token, so leaving the page
            // here still counts as a cancellation.
            await Task.Delay(400, ct);

            var review = new ContactScannerReviewDialog(entity, _eventId)
            {
                Owner = Window.GetWindow(this)
            };
            var ok = review.ShowDialog();
            // There are three outcomes. Saving opens the saved record, an explicit try-again
            // returns to idle, and any other close still opens the detail page of the entity the
            // scan produced.
            if (ok == true && review.SavedEntity is not null)
            {
                NavigateToDetail(review.SavedEntity.Id);
            }
            else if (ok == false && review.TryAgainRequested)
            {
                ResetToIdle();
            }
            else
            {
                NavigateToDetail(entity.Id);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is not shown as an error; the page simply returns to idle.
            ResetToIdle();
        }
        catch (Exception ex)
        {
            _lastError = ex.Message;
            ShowError($"Scan failed: {ex.Message}");
        }
    }

    private void NavigateToDetail(int scannedContactId)
    {
        // A callback supplied by the caller replaces shell navigation entirely.
        if (_onCompleted is not null)
        {
            _onCompleted(scannedContactId);
            return;
        }

        ShellNavigation.NavigateTo(this,
            new ContactScannerDetailPage(scannedContactId),
            $"scannedContactId={scannedContactId}");
    }

    private void TryAgain_Click(object sender, RoutedEventArgs e) => ResetToIdle();

    private void ReportProblem_Click(object sender, RoutedEventArgs e)
    {
        // Falls back to a generic subject when no error has been recorded.
        var message = "Contact Scanner error";
        if (!string.IsNullOrWhiteSpace(_lastError))
            message = $"Contact Scanner: {_lastError}";

        var owner = Window.GetWindow(this);
        App.GetService<HelpScoutSupportService>().OpenReportProblem(owner, message);
    }

    private void ResetToIdle()
    {
        // Also drops the pending bytes and the preview, so nothing from the previous image can be
        // scanned again.
        ProcessingOverlay.Visibility = Visibility.Collapsed;
        ErrorOverlay.Visibility = Visibility.Collapsed;
        PreviewPanel.Visibility = Visibility.Collapsed;
        IdlePanel.Visibility = Visibility.Visible;
        _pendingJpeg = null;
        PreviewImage.Source = null;
    }

    private void ShowPreview(string path)
    {
        try
        {
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(path, UriKind.Absolute);
            // OnLoad reads the whole file during EndInit, so the file is not held open afterwards.
            // DecodePixelWidth 720 decodes a reduced image to save memory.
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile;
            bitmap.DecodePixelWidth = 720;
            bitmap.EndInit();
            // Freezing makes the bitmap read-only and usable from any thread.
            bitmap.Freeze();
            PreviewImage.Source = bitmap;
            PreviewFileName.Text = System.IO.Path.GetFileName(path);
            IdlePanel.Visibility = Visibility.Collapsed;
            PreviewPanel.Visibility = Visibility.Visible;
        }
        catch
        {
            // ignore preview failures
        }
    }

    private void ShowError(string message)
    {
        // Stored so ReportProblem_Click can include it in the report.
        _lastError = message;
        ProcessingOverlay.Visibility = Visibility.Collapsed;
        PreviewPanel.Visibility = Visibility.Collapsed;
        IdlePanel.Visibility = Visibility.Collapsed;
        ErrorText.Text = message;
        ErrorOverlay.Visibility = Visibility.Visible;
    }
}
