// Stand-in for WPF-UI (not served by NuGet here): the message box window type (named by the program, not shown by it).
using System.Windows;

namespace Wpf.Ui.Controls;

public class MessageBox : Window
{
}
