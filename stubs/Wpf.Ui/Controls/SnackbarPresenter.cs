// Stand-in for WPF-UI (not served by NuGet here): the place a snackbar message appears; it shows one message at a
// time and removes it when its time is up.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Wpf.Ui.Controls;

public class SnackbarPresenter : ContentPresenter
{
    private readonly DispatcherTimer _timer = new();

    public SnackbarPresenter()
    {
        _timer.Tick += (_, _) =>
        {
            _timer.Stop();
            Content = null;
        };
    }

    /// <summary>Shows <paramref name="title"/> and <paramref name="message"/> for <paramref name="timeout"/>, replacing any message shown.</summary>
    internal void Show(string title, string message, ControlAppearance appearance, IconElement? icon, TimeSpan timeout)
    {
        var titleText = new System.Windows.Controls.TextBlock { Text = title, FontWeight = FontWeights.SemiBold };
        titleText.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, appearance switch
        {
            ControlAppearance.Danger => "SystemFillColorCriticalBrush",
            ControlAppearance.Success => "SystemFillColorSuccessBrush",
            _ => "TextFillColorPrimaryBrush",
        });
        var text = new StackPanel();
        text.Children.Add(titleText);
        text.Children.Add(new System.Windows.Controls.TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });

        var row = new DockPanel();
        if (icon is not null)
        {
            icon.Margin = new Thickness(0, 0, 12, 0);
            row.Children.Add(icon);
        }
        row.Children.Add(text);

        var card = new Border { Child = row, Padding = new Thickness(16, 12, 16, 12), Margin = new Thickness(24), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8) };
        card.SetResourceReference(Border.BackgroundProperty, "CardBackgroundFillColorDefaultBrush");
        card.SetResourceReference(Border.BorderBrushProperty, "CardStrokeColorDefaultBrush");

        _timer.Stop();
        Content = card;
        _timer.Interval = timeout;
        _timer.Start();
    }
}
