/*
 * A user control for a row of status chips, with a Compact flag its markup can read.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZaltaNix.Controls;

/// <summary>Reusable status chip row.</summary>
public sealed partial class ContentStatusChips : UserControl
{
    /// <summary>
    /// Defaults to false; no change callback is registered here.
    /// </summary>
    public static readonly DependencyProperty CompactProperty =
        DependencyProperty.Register(nameof(Compact), typeof(bool), typeof(ContentStatusChips),
            new PropertyMetadata(false));

    public bool Compact
    {
        get => (bool)GetValue(CompactProperty);
        set => SetValue(CompactProperty, value);
    }

    public ContentStatusChips() => InitializeComponent();
}
