/*
 * A single shared object whose PressedForeground finds the ButtonForegroundPressed brush in
 * application resources. If that is missing it falls back to TextFillColorPrimaryBrush, and gives
 * null when neither is found or no Application exists.
 */
using System.Windows;
using System.Windows.Media;

namespace ZaltaNix.Helpers;

/// <summary>
/// Placeholder target for ContentDialog style bindings.
/// </summary>
internal sealed class ContentDialogBindStub
{
    public static ContentDialogBindStub Instance { get; } = new();

    public Brush? PressedForeground =>
        Application.Current?.TryFindResource("ButtonForegroundPressed") as Brush
            ?? Application.Current?.TryFindResource("TextFillColorPrimaryBrush") as Brush;
}
