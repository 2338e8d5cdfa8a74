/*
 * Modal window that shows the given instructions text and closes with a true dialog result when
 * its button is clicked.
 */
using System.Windows;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content.Dialogs;

public partial class OpenInstructionsDialog : FluentWindow
{
    public OpenInstructionsDialog(string instructions)
    {
        InitializeComponent();
        Title = "Instructions";
        BodyText.Text = instructions;
    }

    private void GotIt_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
