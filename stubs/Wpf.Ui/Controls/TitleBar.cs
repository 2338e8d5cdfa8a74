// Stand-in for WPF-UI (not served by NuGet here): the title bar drawn inside a FluentWindow: its title, the
// minimize / maximize / close buttons, and dragging the window by it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Wpf.Ui.Controls;

/// <summary>
/// Wires the three template buttons to minimize, toggle maximize and close the window holding the
/// bar, and turns a left press on the bar into a window drag, or, on a double-click while
/// ShowMaximize is set, into the maximize toggle.
/// </summary>
[TemplatePart(Name = "PART_MinimizeButton", Type = typeof(System.Windows.Controls.Button))]
[TemplatePart(Name = "PART_MaximizeButton", Type = typeof(System.Windows.Controls.Button))]
[TemplatePart(Name = "PART_CloseButton", Type = typeof(System.Windows.Controls.Button))]
public class TitleBar : Control
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(TitleBar), new PropertyMetadata(null));

    public static readonly DependencyProperty ShowMinimizeProperty = DependencyProperty.Register(
        nameof(ShowMinimize), typeof(bool), typeof(TitleBar), new PropertyMetadata(true));

    public static readonly DependencyProperty ShowMaximizeProperty = DependencyProperty.Register(
        nameof(ShowMaximize), typeof(bool), typeof(TitleBar), new PropertyMetadata(true));

    static TitleBar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(typeof(TitleBar)));
    }

    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool ShowMinimize
    {
        get => (bool)GetValue(ShowMinimizeProperty);
        set => SetValue(ShowMinimizeProperty, value);
    }

    public bool ShowMaximize
    {
        get => (bool)GetValue(ShowMaximizeProperty);
        set => SetValue(ShowMaximizeProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Hook("PART_MinimizeButton", w => w.WindowState = WindowState.Minimized);
        Hook("PART_MaximizeButton", w => w.WindowState =
            w.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
        Hook("PART_CloseButton", w => w.Close());
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        if (Window.GetWindow(this) is not { } window)
            return;
        if (e.ClickCount == 2 && ShowMaximize)
            window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        else
            window.DragMove();
    }

    private void Hook(string part, Action<Window> action)
    {
        if (GetTemplateChild(part) is System.Windows.Controls.Button button)
            button.Click += (_, _) =>
            {
                if (Window.GetWindow(this) is { } window)
                    action(window);
            };
    }
}
