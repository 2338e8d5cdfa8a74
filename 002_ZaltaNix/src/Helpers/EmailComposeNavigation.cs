using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Views.Email;
using ZaltaNix.Views.Login;
using System.Windows;
using System.Windows.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Stores an optional redirect path (e.g. contact card) or prefill for the Send Email compose flow.
/// </summary>
public static class EmailComposeNavigation
{
    /// <summary>
    /// Static state shared by every caller; nothing here is synchronised, so it assumes use from
    /// the UI thread.
    /// </summary>
    private static string? _pendingPath;
    private static SendEmailComposePrefill? _pendingPrefill;

    /// <summary>Sets a redirect target instead of the default compose page.</summary>
    public static void SetPendingPath(string? redirectPath)
    {
        _pendingPath = string.IsNullOrWhiteSpace(redirectPath) ? null : redirectPath.Trim();
    }

    /// <summary>Sets structured prefill for the WPF native compose UI.</summary>
    public static void SetPendingPrefill(SendEmailComposePrefill prefill)
    {
        _pendingPrefill = prefill;
    }

    /// <summary>
    /// True for a bare redirect path too, since TakePendingPrefill can parse prefill out of that
    /// path.
    /// </summary>
    public static bool HasPendingPrefill
        => _pendingPrefill is not null || !string.IsNullOrWhiteSpace(_pendingPath);

    /// <summary>
    /// Queues compose prefill from a deep-link launch arg.
    /// Returns false when args contain no compose deep link.
    /// </summary>
    public static bool TryQueueFromArgs(IEnumerable<string> args, ILogger? log = null)
    {
        if (!SendEmailComposeDeepLink.TryTakeFirst(args, out var parsed) || parsed is null)
        {
            return false;
        }

        // An unrecognised host is still consumed as "no deep link" and nothing is queued, so prior
        // pending state stays.
        if (parsed.UnrecognizedHost)
        {
            log?.LogWarning("Refusing compose deep link from unrecognized host {Host}", parsed.Host);
            return false;
        }

        SetPendingPrefill(parsed.Prefill);
        log?.LogInformation(
            "Queued compose deep link contact={Contact} list={List} presentation={Presentation} template={Template}",
            parsed.Prefill.ContactId,
            parsed.Prefill.ListId,
            parsed.Prefill.PresentationId,
            parsed.Prefill.TemplateId);
        return true;
    }

    /// <summary>Returns the pending path and clears it, defaulting to the compose create route.</summary>
    public static string TakePendingPath()
    {
        var candidate = _pendingPath;
        _pendingPath = null;
        // Clears before returning, so a second call yields the default compose route.
        return string.IsNullOrWhiteSpace(candidate) ? TokenAuthUrl.ComposeEmailPath() : candidate!;
    }

    /// <summary>Returns and clears pending prefill from path or explicit prefill.</summary>
    public static SendEmailComposePrefill TakePendingPrefill()
    {
        // Explicit prefill wins and also discards any pending path, so a stale path cannot leak
        // into the next compose.
        if (_pendingPrefill is not null)
        {
            var prefill = _pendingPrefill;
            _pendingPrefill = null;
            _pendingPath = null;
            return prefill;
        }

        var path = _pendingPath;
        _pendingPath = null;
        // Path is cleared even when it was null; parsing a null path is left to the parser.
        return SendEmailComposePrefillParser.ParseFromRedirectPath(path);
    }

    /// <summary>
    /// Navigates to <see cref="SendEmailComposePage"/> (native WPF compose) from the given page's frame.
    /// If that fails, tries the main window's frame.
    /// </summary>
    public static void OpenFromPage(DependencyObject from, string? redirectPath)
    {
        // Exits silently when sending email is not allowed; pending state is not touched in that
        // case.
        if (!TryGetComposeSettings(out _))
        {
            return;
        }

        SetPendingPath(redirectPath);
        NavigateCompose(from, new SendEmailComposePage());
    }

    /// <summary>
    /// Navigates to <see cref="SendEmailComposePage"/> (native WPF compose) from the given page's frame.
    /// </summary>
    public static void OpenFromPage(DependencyObject from, SendEmailComposePrefill prefill)
    {
        if (!TryGetComposeSettings(out _))
        {
            return;
        }

        // Stored as well as passed to the page, so later consumers of TakePendingPrefill see the
        // same prefill.
        SetPendingPrefill(prefill);
        NavigateCompose(from, new SendEmailComposePage(prefill));
    }

    private static void NavigateCompose(DependencyObject from, SendEmailComposePage page)
    {
        if (ShellNavigation.NavigateTo(from, page, "from=EmailCompose"))
        {
            return;
        }

        // Falls back to the main window only when it differs from the source, so the same failed
        // navigation is not retried.
        if (Application.Current?.MainWindow is { } mainWindow && mainWindow != from
            && ShellNavigation.NavigateTo(mainWindow, page, "from=EmailCompose"))
        {
            return;
        }

        NavigationLog.Failed(typeof(SendEmailComposePage), "from=EmailCompose");
    }

    /// <summary>
    /// Opens the authenticated web compose shell (redirect after SSO).
    /// </summary>
    public static void OpenDialog(Window owner, string? redirectPath, string title = "Send Email")
    {
        if (!TryGetComposeSettings(out var settings))
        {
            return;
        }

        // Settings is non-null here only if CanSendEmail returned true for it.
        var url = TokenAuthUrl.Build(settings!, redirectPath);
        var composeWindow = new SsoLoginDialog(url)
        {
            Owner = owner,
            Title = title
        };
        _ = composeWindow.ShowDialog();
    }

    private static bool TryGetComposeSettings(out ISettingsService? settings)
    {
        settings = App.GetService<ISettingsService>();
        return ShellNavigationAccess.CanSendEmail(settings);
    }

    /// <summary>Navigates to the web redirect shell — rarely needed; use <see cref="OpenFromPage(DependencyObject, string?)"/> for native compose.</summary>
    public static void OpenWebComposeFromPage(DependencyObject from, string? redirectPath)
    {
        // No permission check here, unlike the native compose entry points.
        SetPendingPath(redirectPath);
        _ = ShellNavigation.NavigateTo(from, new ComposeEmailPage(), "from=EmailComposeWeb");
    }

    /// <summary>
    /// Whether <paramref name="page"/> is part of the Send Email flow — used by shell breadcrumbs /
    /// Back / Home to avoid clearing compose session when returning from a pushed dialog.
    /// </summary>
    public static bool IsComposeShellPage(object? page)
        => page is SendEmailComposePage
            or SendEmailComposeRecipientsPage
            or SendEmailComposeTemplatesPage
            or SendEmailComposeMultiSelectPickerPage
            or ComposeEmailPage;
}
