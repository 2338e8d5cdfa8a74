// Stand-in for WPF-UI (not served by NuGet here): the controls dictionary App.xaml merges; it holds the
// default styles of the stand-in controls (the same ones WPF finds through Themes/Generic.xaml).
using System.Windows;

namespace Wpf.Ui.Markup;

public class ControlsDictionary : ResourceDictionary
{
    public ControlsDictionary()
    {
        Source = new Uri("pack://application:,,,/Wpf.Ui;component/Themes/Generic.xaml", UriKind.Absolute);
    }
}
