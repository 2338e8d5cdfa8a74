using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Email;

/// <summary>Read-only preview of the composed email; the Close button closes it.</summary>
public sealed partial class SendEmailComposePreviewDialog : FluentWindow
{
    public SendEmailComposePreviewDialog(ViewModels.SendEmailComposePreviewState preview)
    {
        InitializeComponent();
        // Binds to the state passed in and offers no editing.
        DataContext = preview;
    }

    private void Close_Click(object sender, System.Windows.RoutedEventArgs e) => Close();
}
