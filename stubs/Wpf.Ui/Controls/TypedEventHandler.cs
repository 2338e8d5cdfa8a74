// Stand-in for WPF-UI (not served by NuGet here): the event handler type its controls' events use.
using System.Windows;

namespace Wpf.Ui.Controls;

public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args)
    where TSender : DependencyObject
    where TArgs : RoutedEventArgs;
