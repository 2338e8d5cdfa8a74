// Stand-in for WPF-UI (not served by NuGet here): list, tree and menu controls; they behave as their WPF bases.
namespace Wpf.Ui.Controls;

public class ListView : System.Windows.Controls.ListView
{
}

public class TreeViewItem : System.Windows.Controls.TreeViewItem
{
}

public class MenuItem : System.Windows.Controls.MenuItem
{
}
