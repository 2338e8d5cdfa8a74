/*
 * Writes navigation events to a logger named "ZaltaNix.Navigation", and each entry runs inside a
 * log context scope for its screen name. To, Failed and Back only log. Navigate and TryGoBack log
 * first and then perform the navigation. ToFromShell skips a page that the last To call logged
 * less than 750 ms earlier, so one page change reported by both the navigation path and a shell is
 * logged once. Logging failures are swallowed so that navigation goes on.
 */
using System;
using System.Windows.Controls;
using System.Windows.Navigation;
using ZaltaNix.Helpers.Logging;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Helpers.Logging;

/// <summary>
/// Logs de navegación al archivo del usuario (.log) e historial por dispositivo (.log).
/// Centraliza llamadas en <see cref="NavigationService"/> y en páginas shell (<c>…Page</c>).
/// </summary>
public static class NavigationLog
{
    private static ILogger? _logger;
    /// <summary>
    /// The logger is looked up only once. If the lookup throws, null is cached and navigation
    /// logging stays off for the rest of the process.
    /// </summary>
    private static bool _loggerResolved;
    private static string? _lastScreen;
    private static long _lastTicks;
    private const int DedupeMs = 750;

    private static ILogger? Logger
    {
        get
        {
            if (_loggerResolved)
            {
                return _logger;
            }

            _loggerResolved = true;
            try
            {
                _logger = App.GetService<ILoggerFactory>()
                    .CreateLogger("ZaltaNix.Navigation");
            }
            catch
            {
                _logger = null;
            }

            return _logger;
        }
    }

    public static void To(string screenName, string? detail = null)
    {
        if (string.IsNullOrWhiteSpace(screenName))
        {
            return;
        }

        try
        {
            var logger = Logger;
            if (logger is null)
            {
                return;
            }

            // Recorded only when a logger exists, and before the message is written; ToFromShell
            // compares against these two values.
            _lastScreen = screenName;
            _lastTicks = Environment.TickCount64;

            using (logger.BeginLogContext(LogContext.WithScreen(screenName)))
            {
                if (string.IsNullOrEmpty(detail))
                {
                    logger.LogInformation("Navigate to {Screen}", screenName);
                }
                else
                {
                    logger.LogInformation("Navigate to {Screen} ({Detail})", screenName, detail);
                }
            }
        }
        catch
        {
            // Navegación no debe fallar por el log.
        }
    }

    /// <summary>
    /// Uses Type.Name without the namespace, so pages with the same class name in different
    /// namespaces log the same screen.
    /// </summary>
    public static void To(Type pageType, string? detail = null) => To(pageType.Name, detail);

    public static void Failed(Type pageType, string? detail = null)
    {
        try
        {
            var logger = Logger;
            if (logger is null)
            {
                return;
            }

            var screen = pageType.Name;
            using (logger.BeginLogContext(LogContext.WithScreen(screen)))
            {
                if (string.IsNullOrEmpty(detail))
                {
                    logger.LogWarning("Navigate failed {Screen}", screen);
                }
                else
                {
                    logger.LogWarning("Navigate failed {Screen} ({Detail})", screen, detail);
                }
            }
        }
        catch
        {
            // ignorar
        }
    }

    /// <summary>Cambio de página en shells (dedupe con <see cref="NavigationService"/>).</summary>
    public static void ToFromShell(Type pageType)
    {
        var name = pageType.Name;
        // For example, after To("HomePage") at tick 1000, ToFromShell(HomePage) at 1500 is
        // skipped, while a call at 1800 is logged.
        if (string.Equals(name, _lastScreen, StringComparison.Ordinal)
            && Environment.TickCount64 - _lastTicks < DedupeMs)
        {
            return;
        }

        To(name);
    }

    public static void Back(string? fromScreen = null)
    {
        try
        {
            var logger = Logger;
            if (logger is null)
            {
                return;
            }

            // A blank source screen is logged as "Back".
            var screen = string.IsNullOrWhiteSpace(fromScreen) ? "Back" : fromScreen;
            using (logger.BeginLogContext(LogContext.WithScreen(screen)))
            {
                logger.LogInformation("Navigate back from {Screen}", screen);
            }
        }
        catch
        {
            // ignorar
        }
    }

    /// <summary>Registra el destino y navega a la página.</summary>
    public static void Navigate(NavigationService? nav, Page page, string? detail = null)
    {
        // Logs before navigating, so the entry is written even when nav is null or Navigate
        // throws.
        To(page.GetType(), detail);
        nav?.Navigate(page);
    }

    /// <summary>Delegado explícito para no usar ambigüedad con extensiones en <see cref="NavigationService"/>.</summary>
    public static void Navigate(Action navigate, Type pageType, string? detail = null)
    {
        To(pageType, detail);
        navigate();
    }

    public static bool TryGoBack(NavigationService? nav, string? fromScreen)
    {
        // Returns false and logs nothing when nav is null or there is no back history.
        if (nav?.CanGoBack != true)
        {
            return false;
        }

        Back(fromScreen);
        nav.GoBack();
        return true;
    }
}
