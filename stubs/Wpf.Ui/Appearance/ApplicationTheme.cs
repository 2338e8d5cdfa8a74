// Stand-in for WPF-UI (not served by NuGet here): the theme enumerations and the theme-changed delegate.
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Unknown,
    Light,
    Dark,
    HighContrast,
}

/// <summary>The Windows app theme (Settings > Personalization > Colors).</summary>
public enum SystemTheme
{
    Unknown,
    Light,
    Dark,
    HighContrast,
}

public delegate void ThemeChangedEvent(ApplicationTheme currentApplicationTheme, Color systemAccent);
