namespace ZaltaNix.Models;

/// <summary>User-visible dark-mode preference. <see cref="System"/> tracks the OS dark-mode setting; the others pin and override it.</summary>
public enum AppearanceMode
{
    /// <summary>Follow the OS dark-mode setting.</summary>
    System,
    /// <summary>
    /// Light and Dark pin the theme and override the OS dark-mode setting.
    /// </summary>
    Light,
    Dark,
}
