using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

/// <summary>
/// State for the "Need Help" modal: subject field, message field,
/// attached-screenshot preview, and Submit. Submits through
/// <see cref="HelpScoutTicketService"/>.
/// </summary>
public sealed partial class HelpTicketViewModel : ObservableObject
{
    private readonly HelpScoutTicketService _ticketService;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSubmit))]
    private string _subject = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSubmit))]
    private string _message = string.Empty;

    /// <summary>
    /// PNG bytes of the screen captured before the Help modal opened, handed
    /// to <see cref="HelpScoutTicketService"/> when the user clicks Submit.
    /// Null when no capture was available or the user removed the preview.
    /// </summary>
    [ObservableProperty] private byte[]? _screenshotPng;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSubmit))]
    private bool _isSubmitting;

    [ObservableProperty] private string? _submissionError;

    /// <summary>
    /// Whitespace-only subject or message counts as empty.
    /// </summary>
    public bool CanSubmit =>
        !string.IsNullOrWhiteSpace(Subject) &&
        !string.IsNullOrWhiteSpace(Message) &&
        !IsSubmitting;

    /// <param name="ticketService">Service that sends the ticket.</param>
    /// <param name="prefilledSubject">
    /// Subject carried in from the caller so the user does not have to retype
    /// it. Null leaves the subject field empty.
    /// </param>
    public HelpTicketViewModel(HelpScoutTicketService ticketService, string? prefilledSubject = null)
    {
        _ticketService = ticketService;
        Subject = prefilledSubject ?? string.Empty;
        // The capture is taken before the modal opens and consumed here, so each Help session
        // attaches at most the one screenshot waiting at construction.
        ScreenshotPng = ScreenCaptureService.ConsumeScreenshot();
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task SubmitAsync()
    {
        // The view can call the command while the button is disabled, so the guard repeats
        // CanSubmit to block empty fields and a second send while one is in flight.
        if (!CanSubmit) return;

        IsSubmitting = true;
        SubmissionError = null;
        try
        {
            await _ticketService.SubmitAsync(Subject, Message, ScreenshotPng);
            SubmissionSucceeded?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            SubmissionError = ex.Message;
            // IsSubmitting is only reset on failure, so after success the Submit button stays
            // disabled while the host closes the modal.
            IsSubmitting = false;
        }
    }

    public void RemoveScreenshot() => ScreenshotPng = null;

    /// <summary>
    /// Swaps in freshly captured PNG bytes for the attached screenshot.
    /// </summary>
    public void ReplaceScreenshot(byte[] png) => ScreenshotPng = png;

    public event EventHandler? SubmissionSucceeded;
}
