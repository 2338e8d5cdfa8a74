/*
 * Placeholder detail pane for when no sent email is selected. It binds to the list view model and
 * passes its edit and reset buttons to the host callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.SentEmails;

public partial class SentEmailEmptyDetailPage : Page
{
    private readonly SentEmailSplitHost _host;

    public SentEmailEmptyDetailPage(SentEmailsListViewModel list, SentEmailSplitHost host)
    {
        InitializeComponent();
        _host = host;
        DataContext = list;
    }

    private void EditFilters_Click(object sender, RoutedEventArgs e) => _host.EditFilters();

    private async void Reset_Click(object sender, RoutedEventArgs e) => await _host.ResetFilters();
}
