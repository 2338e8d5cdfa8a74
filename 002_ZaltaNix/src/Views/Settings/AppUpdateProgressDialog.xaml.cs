/*
 * Shows a modal progress window while a caller-supplied download runs, and turns the download's
 * outcome into a bool result. RunDownloadAsync starts the download from the window's Loaded
 * handler. It passes ReportProgress as the progress callback and the window's token for
 * cancellation. It then blocks in ShowDialog until the window closes. Pressing Cancel, or closing
 * the window before the download has finished, cancels that token. Success, cancellation and
 * failure each close the window from the handler's finally block.
 */
using System.Windows;
using Wpf.Ui.Controls;
using Wpf.Ui.Appearance;
using WinButton = System.Windows.Controls.Button;

namespace ZaltaNix.Views.Settings;

public partial class AppUpdateProgressDialog : FluentWindow
{
    /// <summary>
    /// Cancelled by RequestCancel; its token is the one handed to the download delegate.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Set only after the download completes, so the Closed handler cancels only when the window
    /// goes away mid-download.
    /// </summary>
    private bool _finished;

    public AppUpdateProgressDialog()
    {
        InitializeComponent();
        Closed += (_, _) =>
        {
            if (!_finished)
                RequestCancel();
        };
    }

    public CancellationToken CancellationToken => _cts.Token;

    /// <summary>
    /// Runs <paramref name="downloadAsync"/>, reporting download progress onto the
    /// bar. Resolves <c>true</c> when the download completes, <c>false</c> if the
    /// user cancelled. Events are marshalled via Dispatcher.BeginInvoke so a
    /// download thread never blocks on the UI.
    /// </summary>
    public static async Task<bool> RunDownloadAsync(
        Window? owner,
        Func<Action<int>, CancellationToken, Task> downloadAsync)
    {
        ArgumentNullException.ThrowIfNull(downloadAsync);

        var dlg = new AppUpdateProgressDialog { Owner = owner, WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen };
        // RunContinuationsAsynchronously keeps code that awaits this task from running inline
        // inside the TrySet calls.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        dlg.Loaded += async (_, _) =>
        {
            try
            {
                await downloadAsync(dlg.ReportProgress, dlg.CancellationToken).ConfigureAwait(true);
                dlg._finished = true;
                tcs.TrySetResult(true);
            }
            catch (OperationCanceledException)
            {
                tcs.TrySetResult(false);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
            finally
            {
                if (dlg.IsVisible)
                    dlg.Close();
            }
        };

        dlg.ShowDialog();

        // ShowDialog can return while the download is still running, for example after the user
        // closes the window. The result is then false, and later TrySet calls have no effect.
        if (!tcs.Task.IsCompleted)
            tcs.TrySetResult(false);

        return await tcs.Task.ConfigureAwait(true);
    }

    public void SetProgress(int percent) => ReportProgress(percent);

    private void ReportProgress(int percent)
    {
        if (Dispatcher.CheckAccess()) Apply();
        else Dispatcher.BeginInvoke(new Action(Apply));
        void Apply()
        {
            // Out-of-range values are clamped: 150 shows "Finishing…", and -5 shows "Downloading…
            // 0%".
            var p = Math.Clamp(percent, 0, 100);
            if (ProgressRing.IsIndeterminate) ProgressRing.IsIndeterminate = false;
            ProgressRing.Progress = p;
            StatusText.Text = p >= 100
                ? "Finishing…"
                : $"Downloading… {p}%";
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // The window stays open here. It closes once the download observes the token and the
        // Loaded handler's finally block runs.
        StatusText.Text = "Cancelling…";
        ProgressRing.IsIndeterminate = true;
        RequestCancel();
    }

    private void RequestCancel()
    {
        try
        {
            if (!_cts.IsCancellationRequested)
                _cts.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }
}
