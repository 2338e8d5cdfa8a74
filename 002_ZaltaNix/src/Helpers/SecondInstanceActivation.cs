/*
 * Handles a request from a second launch of the app. It moves onto the UI thread and queues the
 * launch arguments as an email-compose request and as a deep link. It then tries to bring the main
 * window forward and drain queued deep links into its shell. If no main window exists yet, the
 * activation flag stays set and OnWindowShown repeats the attempt later.
 */
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using ZaltaNix.Services;
using ZaltaNix.Views;

namespace ZaltaNix.Helpers;

/// <summary>
/// Handles a second launch of the app: queues its email-compose and x-callback arguments,
/// restores and activates the main window, and drains pending deep links into the shell.
/// </summary>
public sealed class SecondInstanceActivation
{
    private bool _activateWhenWindowShown;

    public void OnRequest(SingleInstanceRequest request)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            // Re-enters on the dispatcher so the rest runs on the UI thread; with no current
            // application the work goes on in the calling thread.
            dispatcher.BeginInvoke(() => OnRequest(request));
            return;
        }

        var args = request.Args ?? [];
        EmailComposeNavigation.TryQueueFromArgs(args, TryLog());
        TryQueueXCallback(args);

        // Set before TryApply so that a request arriving before the main window exists is still
        // remembered.
        _activateWhenWindowShown = true;
        TryApply();
    }

    public void OnWindowShown() => TryApply();

    private void TryApply()
    {
        var mainWindow = System.Windows.Application.Current?.Windows
            .OfType<MainWindow>()
            .FirstOrDefault();
        if (mainWindow is null) return;

        if (_activateWhenWindowShown)
        {
            mainWindow.RestoreAndActivate();
            // Cleared only after activating, so later OnWindowShown calls do not pull the window
            // forward again.
            _activateWhenWindowShown = false;
        }

        if (!mainWindow.ShowsShell) return;
        var shell = mainWindow.TryGetShell();
        // Started without awaiting; DrainAsync logs its own failures, so an exception cannot
        // escape here.
        if (shell is not null) _ = DrainAsync(shell);
    }

    /// <summary>Relay a second launch's x-callback URL into the pending deep-link
    /// queue.</summary>
    private static void TryQueueXCallback(string[] args)
    {
        try
        {
            if (System.Windows.Application.Current is App) App.GetService<PendingDeepLinkService>().TryQueueFromArgs(args);
        }
        catch (Exception ex)
        {
            var log = TryLog();
            log?.LogWarning(ex, "Second-instance x-callback queue failed");
        }
    }

    private static async Task DrainAsync(MainShell shell)
    {
        try
        {
            await shell.DrainPendingDeepLinksAsync();
        }
        catch (Exception ex)
        {
            var log = TryLog();
            log?.LogWarning(ex, "Second-instance deep-link drain failed");
        }
    }

    private static ILogger? TryLog()
    {
        try
        {
            // Returns null outside App or when resolving the logger fails, which is why every
            // caller logs with a null check.
            return System.Windows.Application.Current is App ? App.GetService<ILoggerFactory>().CreateLogger("Startup") : null;
        }
        catch
        {
            return null;
        }
    }
}
