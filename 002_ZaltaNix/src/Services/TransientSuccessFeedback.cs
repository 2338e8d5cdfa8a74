/*
 * Shows a short success snackbar through the WPF UI snackbar service on the dispatcher's thread.
 * Blank messages are dropped, a blank title becomes "Done", and both are trimmed. Calls from other
 * threads are queued with BeginInvoke and return at once; if no snackbar presenter exists yet, the
 * message is only logged.
 */
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace ZaltaNix.Services;

public sealed class TransientSuccessFeedback : ITransientSuccessFeedback
{
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(3);

    private readonly ISnackbarService _snackbar;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    private readonly ILogger<TransientSuccessFeedback> _logger;

    public TransientSuccessFeedback(ISnackbarService snackbar, System.Windows.Threading.Dispatcher dispatcher, ILogger<TransientSuccessFeedback> logger)
    {
        _snackbar = snackbar;
        _dispatcher = dispatcher;
        _logger = logger;
        // Sets the default timeout on the shared snackbar service, so it applies to its other
        // callers as well.
        _snackbar.DefaultTimeOut = DefaultTimeout;
    }

    public void ShowSuccess(string message, string? title = null)
    {
        if (string.IsNullOrWhiteSpace(message)) return;

        var t = string.IsNullOrWhiteSpace(title) ? "Done" : title.Trim();
        var body = message.Trim();

        if (_dispatcher.CheckAccess())
        {
            ShowInternal();
            return;
        }

        _dispatcher.BeginInvoke(ShowInternal);

        void ShowInternal()
        {
            // Checked when the work runs, not when ShowSuccess was called.
            if (_snackbar.GetSnackbarPresenter() is null)
            {
                _logger.LogDebug(
                    "ShowSuccess skipped — SnackbarPresenter not set (pre-shell): {Title} / {Message}",
                    t,
                    body);
                return;
            }
            // Failures are logged instead of thrown; on the BeginInvoke path no caller could catch
            // them.
            try
            {
                _snackbar.Show(
                    t,
                    body,
                    ControlAppearance.Success,
                    new SymbolIcon(SymbolRegular.CheckmarkCircle24, 14f),
                    DefaultTimeout);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    ex,
                    "ShowSuccess failed: {Title} / {Message}",
                    t,
                    body);
            }
        }
    }
}
