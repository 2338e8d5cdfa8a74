// Stand-in for WPF-UI (not served by NuGet here): content on a card surface (card brushes of the theme).
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public class Card : ContentControl
{
    static Card()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
    }
}

/// <summary>Image that shows its source.</summary>
public class Image : System.Windows.Controls.Image
{
}
