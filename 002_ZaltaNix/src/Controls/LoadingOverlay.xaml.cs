/*
 * Code-behind for a loading overlay that exposes Message and RingSize as dependency properties for
 * its XAML to bind to.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ZaltaNix.Controls;

public sealed partial class LoadingOverlay : UserControl
{
    /// <summary>
    /// Message has no default and stays null until set.
    /// </summary>
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(string), typeof(LoadingOverlay));

    /// <summary>
    /// RingSize defaults to 48.
    /// </summary>
    public static readonly DependencyProperty RingSizeProperty = DependencyProperty.Register(
        nameof(RingSize), typeof(double), typeof(LoadingOverlay),
        new PropertyMetadata(48.0));

    public string? Message
    {
        get => (string?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public double RingSize
    {
        get => (double)GetValue(RingSizeProperty);
        set => SetValue(RingSizeProperty, value);
    }

    public LoadingOverlay()
    {
        InitializeComponent();
    }
}
