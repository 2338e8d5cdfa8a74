using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf.Ui.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Themed card around a chart, with the theme's stroke border and corner radius.
/// </summary>
public static class EventChartChrome
{
  /// <summary>The bare card: a themed surface with a child (usually a titled chart or group body).</summary>
  public static Border Card(UIElement child, Thickness? margin = null) =>
    new()
    {
      Background = ResourceBrush.Get("CardBackgroundFillColorDefaultBrush", Brushes.Transparent),
      BorderBrush = ResourceBrush.Get("CardStrokeColorDefaultBrush", Brushes.Gray),
      BorderThickness = new(1),
      CornerRadius = new(8),
      Padding = new(16),
      Margin = margin ?? new Thickness(0, 0, 0, 12),
      Child = child,
    };

  /// <summary>Titled chart card with an optional hint line above the body.</summary>
  public static Border TitledCard(string title, string? hint, UIElement body, Thickness? margin = null)
  {
    var stack = new StackPanel();
    stack.Children.Add(new Wpf.Ui.Controls.TextBlock
    {
      Text = title,
      FontTypography = FontTypography.BodyStrong,
    });
    // The hint sits between title and body with its own bottom margin, so the body is added
    // directly after it.
    if (!string.IsNullOrWhiteSpace(hint))
    {
      stack.Children.Add(new Wpf.Ui.Controls.TextBlock
      {
        Text = hint,
        FontTypography = FontTypography.Caption,
        Appearance = TextColor.Secondary,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 4, 0, 8),
      });
      stack.Children.Add(body);
    }
    else
    {
      // Without a hint, the wrapper Grid supplies the 8-unit gap under the title that the hint's
      // margin would otherwise provide.
      var gap = new Grid { Margin = new Thickness(0, 8, 0, 0) };
      gap.Children.Add(body);
      stack.Children.Add(gap);
    }

    // The card takes the caller's margin, or defaults to a 12-unit bottom margin for vertical
    // stacking.
    return Card(stack, margin);
  }
}
