// Stand-in for WPF-UI (not served by NuGet here): applies a theme by pointing the application's
// ThemesDictionary at that theme's brushes, reports the theme in effect and the Windows one.
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Wpf.Ui.Controls;
using Wpf.Ui.Markup;

namespace Wpf.Ui.Appearance;

public static class ApplicationThemeManager
{
    private static ApplicationTheme _appTheme = ApplicationTheme.Unknown;

    /// <summary>Raised after a theme is applied.</summary>
    public static event ThemeChangedEvent? Changed;

    /// <summary>
    /// Swaps the application's <see cref="ThemesDictionary"/> to <paramref name="applicationTheme"/> and sets
    /// <paramref name="backgroundEffect"/> on the open <see cref="FluentWindow"/>s. The stand-in has one accent
    /// colour, so <paramref name="updateAccent"/> changes nothing.
    /// </summary>
    public static void Apply(
        ApplicationTheme applicationTheme,
        WindowBackdropType backgroundEffect = WindowBackdropType.Mica,
        bool updateAccent = true)
    {
        if (applicationTheme == ApplicationTheme.Unknown)
            return;

        _appTheme = applicationTheme;
        if (Application.Current is { } app)
        {
            var dictionary = FindThemesDictionary(app.Resources);
            if (dictionary is not null && dictionary.Theme != applicationTheme)
                dictionary.Theme = applicationTheme;

            foreach (var window in app.Windows.OfType<FluentWindow>())
                window.WindowBackdropType = backgroundEffect;
        }

        Changed?.Invoke(applicationTheme, SystemAccent());
    }

    /// <summary>Applies the theme Windows is set to.</summary>
    public static void ApplySystemTheme() => Apply(SystemAppTheme());

    /// <summary>The applied theme; before any Apply, the one the merged ThemesDictionary holds.</summary>
    public static ApplicationTheme GetAppTheme()
    {
        if (_appTheme == ApplicationTheme.Unknown && Application.Current is { } app)
            return FindThemesDictionary(app.Resources)?.Theme ?? ApplicationTheme.Unknown;
        return _appTheme;
    }

    /// <summary>Reads the Windows app theme: high contrast, or the AppsUseLightTheme setting.</summary>
    public static SystemTheme GetSystemTheme()
    {
        if (SystemParameters.HighContrast)
            return SystemTheme.HighContrast;
        var value = Registry.GetValue(
            @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize",
            "AppsUseLightTheme",
            null);
        return value switch
        {
            int i when i == 0 => SystemTheme.Dark,
            int => SystemTheme.Light,
            _ => SystemTheme.Unknown,
        };
    }

    public static bool IsHighContrast() => GetAppTheme() == ApplicationTheme.HighContrast;

    internal static ApplicationTheme SystemAppTheme() => GetSystemTheme() switch
    {
        SystemTheme.Dark => ApplicationTheme.Dark,
        SystemTheme.HighContrast => ApplicationTheme.HighContrast,
        _ => ApplicationTheme.Light,
    };

    internal static Uri ThemeSource(ApplicationTheme theme) => new(
        "pack://application:,,,/Wpf.Ui;component/Resources/" + (theme switch
        {
            ApplicationTheme.Dark => "Dark",
            ApplicationTheme.HighContrast => "HighContrast",
            _ => "Light",
        }) + ".xaml",
        UriKind.Absolute);

    private static ThemesDictionary? FindThemesDictionary(ResourceDictionary resources)
    {
        foreach (var merged in resources.MergedDictionaries)
        {
            if (merged is ThemesDictionary themes)
                return themes;
            if (FindThemesDictionary(merged) is { } nested)
                return nested;
        }
        return null;
    }

    private static Color SystemAccent() =>
        Application.Current?.TryFindResource("SystemAccentColorBrush") is SolidColorBrush accent
            ? accent.Color
            : SystemParameters.WindowGlassColor;
}
