// Stand-in for WPF-UI (not served by NuGet here): the theme dictionary App.xaml merges. It loads the
// colours and brushes of the chosen theme; ApplicationThemeManager swaps its Source on a theme change.
using System.Windows;
using Wpf.Ui.Appearance;

namespace Wpf.Ui.Markup;

public class ThemesDictionary : ResourceDictionary
{
    private ApplicationTheme _theme;

    public ThemesDictionary()
    {
        Theme = ApplicationTheme.Light;
    }

    public ApplicationTheme Theme
    {
        get => _theme;
        set
        {
            _theme = value;
            Source = ApplicationThemeManager.ThemeSource(value);
        }
    }
}
