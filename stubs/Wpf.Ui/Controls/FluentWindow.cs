// Stand-in for WPF-UI (not served by NuGet here): the app's window type. The stand-in draws no Mica or other
// backdrop; it keeps the backdrop type and takes its colours from the theme brushes.
using System.Windows;

namespace Wpf.Ui.Controls;

public class FluentWindow : Window
{
    public static readonly DependencyProperty WindowBackdropTypeProperty = DependencyProperty.Register(
        nameof(WindowBackdropType), typeof(WindowBackdropType), typeof(FluentWindow),
        new PropertyMetadata(WindowBackdropType.None));

    public static readonly DependencyProperty ExtendsContentIntoTitleBarProperty = DependencyProperty.Register(
        nameof(ExtendsContentIntoTitleBar), typeof(bool), typeof(FluentWindow), new PropertyMetadata(false));

    public FluentWindow()
    {
        SetResourceReference(BackgroundProperty, "ApplicationBackgroundBrush");
        SetResourceReference(ForegroundProperty, "TextFillColorPrimaryBrush");
    }

    public WindowBackdropType WindowBackdropType
    {
        get => (WindowBackdropType)GetValue(WindowBackdropTypeProperty);
        set => SetValue(WindowBackdropTypeProperty, value);
    }

    /// <summary>True when the window's content draws its own <see cref="TitleBar"/>.</summary>
    public bool ExtendsContentIntoTitleBar
    {
        get => (bool)GetValue(ExtendsContentIntoTitleBarProperty);
        set => SetValue(ExtendsContentIntoTitleBarProperty, value);
    }
}

public static class WindowBackdrop
{
    /// <summary>
    /// Takes the backdrop off <paramref name="window"/>. The stand-in draws none, so this only records
    /// <see cref="WindowBackdropType.None"/> on a <see cref="FluentWindow"/>.
    /// </summary>
    public static bool RemoveBackdrop(Window? window)
    {
        if (window is null)
            return false;
        if (window is FluentWindow fluent)
            fluent.WindowBackdropType = WindowBackdropType.None;
        return true;
    }
}
