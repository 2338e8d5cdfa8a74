// Stand-in for WPF-UI (not served by NuGet here): the button family. They keep the WPF button look; an
// appearance other than the default takes the accent or danger brush, and icons are kept but not drawn.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Wpf.Ui.Controls;

/// <summary>
/// Buttons that keep the plain WPF template. Appearance changes only brushes, through a
/// property-changed callback: Primary and Danger bind the background to a theme resource and use
/// white text, Transparent clears the background, and Secondary, Success or a return to the default
/// clear both local values so the style's brushes show again. Hyperlink opens NavigateUri through
/// the shell, DropDownButton opens a ContextMenu flyout below itself, and CalendarDatePicker builds
/// a new calendar popup on each click that writes Date back and closes.
/// </summary>
public class Button : System.Windows.Controls.Button
{
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(IconElement), typeof(Button), new PropertyMetadata(null));

    public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
        nameof(Appearance), typeof(ControlAppearance), typeof(Button),
        new PropertyMetadata(ControlAppearance.Secondary, OnAppearanceChanged));

    public IconElement? Icon
    {
        get => (IconElement?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public ControlAppearance Appearance
    {
        get => (ControlAppearance)GetValue(AppearanceProperty);
        set => SetValue(AppearanceProperty, value);
    }

    private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (Button)d;
        switch ((ControlAppearance)e.NewValue)
        {
            case ControlAppearance.Primary:
                button.SetResourceReference(BackgroundProperty, "SystemAccentColorBrush");
                button.Foreground = System.Windows.Media.Brushes.White;
                break;
            case ControlAppearance.Danger:
                button.SetResourceReference(BackgroundProperty, "SystemFillColorCriticalBrush");
                button.Foreground = System.Windows.Media.Brushes.White;
                break;
            case ControlAppearance.Transparent:
                button.Background = System.Windows.Media.Brushes.Transparent;
                button.ClearValue(ForegroundProperty);
                break;
            default:
                button.ClearValue(BackgroundProperty);
                button.ClearValue(ForegroundProperty);
                break;
        }
    }
}

/// <summary>Button used as a link (kept with the WPF button look).</summary>
public class HyperlinkButton : Button
{
}

/// <summary>Button that opens <see cref="NavigateUri"/> in the browser when clicked.</summary>
public class Hyperlink : Button
{
    public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.Register(
        nameof(NavigateUri), typeof(string), typeof(Hyperlink), new PropertyMetadata(string.Empty));

    public string NavigateUri
    {
        get => (string)GetValue(NavigateUriProperty);
        set => SetValue(NavigateUriProperty, value);
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (!string.IsNullOrEmpty(NavigateUri))
            Process.Start(new ProcessStartInfo(new Uri(NavigateUri).AbsoluteUri) { UseShellExecute = true });
    }
}

/// <summary>Button that opens its <see cref="Flyout"/> (a context menu) below itself when clicked.</summary>
public class DropDownButton : Button
{
    public static readonly DependencyProperty FlyoutProperty = DependencyProperty.Register(
        nameof(Flyout), typeof(object), typeof(DropDownButton), new PropertyMetadata(null));

    public object? Flyout
    {
        get => GetValue(FlyoutProperty);
        set => SetValue(FlyoutProperty, value);
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (Flyout is ContextMenu menu)
        {
            menu.PlacementTarget = this;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }
    }
}

/// <summary>Toggle button for an on/off choice.</summary>
public class ToggleSwitch : ToggleButton
{
}

/// <summary>Button showing a date; clicking it opens a calendar that sets <see cref="Date"/>.</summary>
public class CalendarDatePicker : Button
{
    public static readonly DependencyProperty DateProperty = DependencyProperty.Register(
        nameof(Date), typeof(DateTime?), typeof(CalendarDatePicker),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public DateTime? Date
    {
        get => (DateTime?)GetValue(DateProperty);
        set => SetValue(DateProperty, value);
    }

    protected override void OnClick()
    {
        base.OnClick();
        var calendar = new Calendar { SelectedDate = Date, DisplayDate = Date ?? DateTime.Today };
        var popup = new Popup
        {
            Child = calendar,
            PlacementTarget = this,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
        };
        calendar.SelectedDatesChanged += (_, _) =>
        {
            Date = calendar.SelectedDate;
            popup.IsOpen = false;
        };
        popup.IsOpen = true;
    }
}
