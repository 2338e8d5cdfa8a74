/*
 * Shows a local image file with Ctrl+wheel zoom and a double-click reset, and reports load
 * failures through the Failed event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shell;

namespace ZaltaNix.Views.Content.Viewer.Image;

public partial class ImagePresentationView : UserControl
{
    public event EventHandler<string>? Failed;

    public ImagePresentationView(string localFilePath)
    {
        InitializeComponent();
        try
        {
            // A malformed path throws from the Uri constructor. Errors thrown by BitmapImage land
            // in the same catch.
            var bitmap = new BitmapImage(new Uri(localFilePath));
            ImageContent.Source = bitmap;
        }
        catch (Exception ex)
        {
            // Raised after construction returns, so handlers attached by the caller see it.
            Dispatcher.BeginInvoke(new Action(() => Failed?.Invoke(this, ex.Message)));
        }
    }

    // Ctrl+wheel zooms; plain wheel falls through to the scroller.
    private void Image_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (Keyboard.Modifiers != ModifierKeys.Control) return;
        e.Handled = true;
        // Each wheel step multiplies or divides by 1.15, clamped to 0.5–8. From 1.0, one step up
        // gives 1.15; from 7.5, a step up gives 8.0, not 8.625.
        var factor = e.Delta > 0 ? 1.15 : 1 / 1.15;
        var scale = Math.Clamp(ImageScale.ScaleX * factor, 0.5, 8.0);
        // X and Y are always set together, so reading ScaleX alone gives the current zoom.
        ImageScale.ScaleX = scale;
        ImageScale.ScaleY = scale;
    }

    private void Image_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        ImageScale.ScaleX = 1;
        ImageScale.ScaleY = 1;
    }
}
