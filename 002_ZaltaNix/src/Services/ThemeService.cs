/*
 * Applies the user's Light, Dark or System appearance through the WPF UI theme manager and keeps a
 * theme-specific brand resource dictionary in step with it. LoadAndApply installs the process-wide
 * hooks once and applies the stored mode; Apply also saves the choice under "appearance_mode". In
 * System mode, open and newly loaded FluentWindows get a SystemThemeWatcher, while Light and Dark
 * unwatch the loaded ones. Theme change events are coalesced into a single brand swap queued at
 * ApplicationIdle priority.
 */
using System.Windows;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using Microsoft.Extensions.Logging;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace ZaltaNix.Services;

public sealed class ThemeService
{
    private readonly ISettingsService _settings;
    private readonly ILogger<ThemeService>? _log;
    /// <summary>
    /// Dictionary merged by the last swap; passed back to BrandResourceSwap.Apply as the one to
    /// replace.
    /// </summary>
    private ResourceDictionary? _brandDictionary;
    /// <summary>
    /// These two flags keep the hooks in LoadAndApply from being registered twice;
    /// _themeChangeQueued is true while a brand swap waits on the dispatcher.
    /// </summary>
    private bool _listeningToThemeChanged;
    private bool _windowLoadedHooked;
    private bool _themeChangeQueued;

    public ThemeService(ISettingsService settings, ILogger<ThemeService>? log = null)
    {
        _settings = settings;
        _log = log;
    }

    /// <summary>
    /// Re-read from settings on every access, with "System" as the default raw value.
    /// </summary>
    public AppearanceMode CurrentMode =>
        AppearanceModeExtensions.FromRawValue(_settings.GetValue<string>("appearance_mode", "System"));

    /// <summary>
    /// Hooks the theme listeners and applies <see cref="CurrentMode"/> from user settings without persisting it.
    /// </summary>
    public void LoadAndApply()
    {
        EnsureThemeChangedListener();
        EnsureWindowLoadedHook();
        PageForegroundFix.EnsureHooked();
        ApplyCore(CurrentMode, persist: false);
    }

    public void Apply(AppearanceMode mode)
    {
        ApplyCore(mode, persist: true);
    }

    private void ApplyCore(AppearanceMode mode, bool persist)
    {
        // SetValueAsync is not awaited, so the theme is applied without waiting for the save.
        if (persist)
            _settings.SetValueAsync("appearance_mode", mode.ToRawValue());

        switch (mode)
        {
            case AppearanceMode.Light:
                StopWatchingOpenWindows();
                ApplicationThemeManager.Apply(
                    ApplicationTheme.Light,
                    WindowBackdropType.Mica,
                    updateAccent: true);
                break;
            case AppearanceMode.Dark:
                StopWatchingOpenWindows();
                ApplicationThemeManager.Apply(
                    ApplicationTheme.Dark,
                    WindowBackdropType.Mica,
                    updateAccent: true);
                break;
            case AppearanceMode.System:
            // Any unrecognised mode gets System behaviour.
            default:
                ApplicationThemeManager.ApplySystemTheme();
                StartWatchingOpenWindows();
                break;
        }

        // Brand resources follow the theme the manager actually ended with, so in System mode they
        // match the OS theme.
        ApplyBrandResources(ApplicationThemeManager.GetAppTheme());
    }

    /// <summary>
    /// Applies the backdrop policy to a <see cref="FluentWindow"/> and, in System mode, attaches a
    /// <see cref="SystemThemeWatcher"/> to it.
    /// </summary>
    public void RegisterWindow(Window window)
    {
        if (window is not FluentWindow fluent) return;

        WindowBackdropPolicy.Apply(fluent);

        // In Light or Dark mode only the backdrop policy is applied.
        if (CurrentMode == AppearanceMode.System)
        {
            SystemThemeWatcher.Watch(
                fluent,
                WindowBackdropPolicy.Desired,
                updateAccent: true);
        }
    }

    /// <summary>
    /// Current primary hex (`#RRGGBB`) for the application theme: <c>#184784</c> unless the theme is Dark,
    /// in which case <c>#4A90E2</c>.
    /// </summary>
    public static string CurrentPrimaryHex
    {
        get
        {
            if (ApplicationThemeManager.GetAppTheme() != ApplicationTheme.Dark)
                return "#184784";
            return "#4A90E2";
        }
    }

    private void EnsureThemeChangedListener()
    {
        if (_listeningToThemeChanged) return;
        ApplicationThemeManager.Changed += OnApplicationThemeChanged;
        _listeningToThemeChanged = true;
    }

    private void EnsureWindowLoadedHook()
    {
        if (_windowLoadedHooked) return;
        // A class handler fires for every Window loaded for the rest of the process, so windows
        // created later also get the backdrop policy and watcher.
        EventManager.RegisterClassHandler(
            typeof(Window),
            FrameworkElement.LoadedEvent,
            new RoutedEventHandler(OnAnyWindowLoaded));
        _windowLoadedHooked = true;
    }

    private void OnAnyWindowLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Window window) return;
        WindowBackdropPolicy.Apply(window);
        if (window is not FluentWindow fluent) return;
        // The mode is read at load time, so a window opened after a mode change follows the new
        // mode.
        if (CurrentMode != AppearanceMode.System) return;
        SystemThemeWatcher.Watch(
            fluent,
            WindowBackdropPolicy.Desired,
            updateAccent: true);
    }

    private void OnApplicationThemeChanged(ApplicationTheme currentTheme, System.Windows.Media.Color systemAccent)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            _log?.LogWarning("MLWIN-353 theme Changed dropped — no dispatcher. eventTheme={EventTheme}", currentTheme);
            return;
        }
        // Extra events while a swap is pending are only logged; the queued swap reads GetAppTheme
        // when it runs, so it uses the latest theme rather than this event's.
        if (_themeChangeQueued)
        {
            _log?.LogInformation("MLWIN-353 theme Changed coalesced. eventTheme={EventTheme} appTheme={AppTheme}",
                currentTheme,
                ApplicationThemeManager.GetAppTheme());
            return;
        }
        _themeChangeQueued = true;
        _log?.LogInformation("MLWIN-353 theme Changed queued. eventTheme={EventTheme} appTheme={AppTheme} sysTheme={SysTheme} mode={Mode} accent={Accent}",
            currentTheme,
            ApplicationThemeManager.GetAppTheme(),
            ApplicationThemeManager.GetSystemTheme(),
            CurrentMode,
            systemAccent);

        dispatcher.BeginInvoke(() =>
        {
            // Cleared before the swap so a Changed event raised during it queues a fresh one.
            _themeChangeQueued = false;
            try
            {
                var prior = _brandDictionary?.Source?.OriginalString;
                ApplyBrandResources(ApplicationThemeManager.GetAppTheme());
                _log?.LogInformation("MLWIN-353 brand swap. prior={Prior} next={Next}",
                    prior,
                    _brandDictionary?.Source?.OriginalString);
            }
            catch (Exception ex)
            {
                _log?.LogError(ex, "MLWIN-353 idle brand swap failed");
            }
        }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
    }

    private void ApplyBrandResources(ApplicationTheme theme)
    {
        // Without an Application nothing is merged and _brandDictionary keeps its previous value.
        if (System.Windows.Application.Current is not { } app) return;
        var nextUri = BrandResourceSwap.UriFor(theme);
        _brandDictionary = BrandResourceSwap.Apply(
            app.Resources.MergedDictionaries,
            nextUri,
            _brandDictionary);
    }

    private static void StartWatchingOpenWindows()
    {
        if (System.Windows.Application.Current is null) return;

        // Every FluentWindow gets a watcher here, loaded or not, unlike StopWatchingOpenWindows.
        foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
        {
            if (window is not FluentWindow fluent) continue;
            SystemThemeWatcher.Watch(
                fluent,
                WindowBackdropPolicy.Desired,
                updateAccent: true);
        }
    }

    private static void StopWatchingOpenWindows()
    {
        if (System.Windows.Application.Current is null) return;

        foreach (var window in System.Windows.Application.Current.Windows.OfType<Window>())
        {
            if (window is not FluentWindow) continue;
            // Unloaded windows are skipped, and an InvalidOperationException from UnWatch is
            // ignored so the remaining windows are still processed.
            if (!window.IsLoaded) continue;
            try
            {
                SystemThemeWatcher.UnWatch(window);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
