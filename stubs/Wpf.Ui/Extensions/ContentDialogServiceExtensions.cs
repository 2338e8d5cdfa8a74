// Stand-in for WPF-UI (not served by NuGet here): the Wpf.Ui.Extensions namespace the program imports; it calls none
// of its members, so the class stays empty.
namespace Wpf.Ui.Extensions;

public static class ContentDialogServiceExtensions
{
}
