using System.Windows;
using System.Windows.Media;

namespace ZaltaNix.Helpers;

/// <summary>
/// Resolves a brush from the active theme dictionaries at CALL time. A brush cached as a
/// static field never follows a mid-session theme switch, so the caller-side read is the
/// point. A lookup that fails degrades to the caller's fallback instead of throwing
/// mid-paint.
/// </summary>
public static class ResourceBrush
{
    public static Brush? TryGet(string key)
    {
        try
        {
            // Missing keys and non-Brush resources both come back as null; no Application also
            // yields null.
            return Application.Current?.TryFindResource(key) as Brush;
        }
        catch
        {
            // Any lookup exception is swallowed so a paint path falls back instead of crashing.
            return null;
        }
    }

    /// <summary>The themed brush for <paramref name="key"/>, or <paramref name="fallback"/>
    /// when the resource is missing or unusable in this context.</summary>
    public static Brush Get(string key, Brush fallback)
        => TryGet(key) ?? fallback;
}
