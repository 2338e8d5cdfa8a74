// Stand-in for WPF-UI (not served by NuGet here): a TextBlock that takes its size and weight from a step of the
// Fluent type ramp and its colour from the theme's text brushes.
using System.Windows;

namespace Wpf.Ui.Controls;

public class TextBlock : System.Windows.Controls.TextBlock
{
    public static readonly DependencyProperty FontTypographyProperty = DependencyProperty.Register(
        nameof(FontTypography), typeof(FontTypography), typeof(TextBlock),
        new PropertyMetadata(FontTypography.Body, OnFontTypographyChanged));

    public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
        nameof(Appearance), typeof(TextColor), typeof(TextBlock),
        new PropertyMetadata(TextColor.Primary, OnAppearanceChanged));

    public FontTypography FontTypography
    {
        get => (FontTypography)GetValue(FontTypographyProperty);
        set => SetValue(FontTypographyProperty, value);
    }

    public TextColor Appearance
    {
        get => (TextColor)GetValue(AppearanceProperty);
        set => SetValue(AppearanceProperty, value);
    }

    private static void OnFontTypographyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var text = (TextBlock)d;
        (text.FontSize, text.FontWeight) = (FontTypography)e.NewValue switch
        {
            FontTypography.Caption => (12d, FontWeights.Normal),
            FontTypography.BodyStrong => (14d, FontWeights.SemiBold),
            FontTypography.Subtitle => (20d, FontWeights.SemiBold),
            FontTypography.Title => (28d, FontWeights.SemiBold),
            _ => (14d, FontWeights.Normal),
        };
    }

    /// <summary>
    /// Every colour but Secondary gets the primary brush here. WPF-UI gives Tertiary and Disabled
    /// their own brushes.
    /// </summary>
    private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((TextBlock)d).SetResourceReference(ForegroundProperty,
            (TextColor)e.NewValue == TextColor.Secondary ? "TextFillColorSecondaryBrush" : "TextFillColorPrimaryBrush");
}
