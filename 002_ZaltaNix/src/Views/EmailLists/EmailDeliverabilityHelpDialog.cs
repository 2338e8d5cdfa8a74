/*
 * Read-only help window about email statuses; its only action closes it without setting a result.
 */
using System.Windows;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.EmailLists;

public partial class EmailDeliverabilityHelpDialog : FluentWindow
{
    public EmailDeliverabilityHelpDialog()
    {
        InitializeComponent();
        Title = "What do these email statuses mean?";
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
