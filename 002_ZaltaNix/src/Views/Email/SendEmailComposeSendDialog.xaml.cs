/*
 * A modal send-confirmation window that builds a campaign request from the compose session.
 * Confirming succeeds only if BuildPrimaryRequest returns without throwing. The window then closes
 * with a true result and BuiltRequest set. Otherwise it shows the error on its own dialog host and
 * stays open.
 */
using System.Windows;
using Wpf.Ui.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Requests;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Email;

public partial class SendEmailComposeSendDialog : FluentWindow
{
    public SendEmailComposeSendDialogViewModel Model { get; }

    /// <summary>
    /// Stays null after cancel or a failed build, so callers should read it only when ShowDialog
    /// returned true.
    /// </summary>
    public BuildAndSendCampaignRequest? BuiltRequest { get; private set; }

    public SendEmailComposeSendDialog(SendEmailComposeSession session, bool scheduleEmailsEnabled = false)
    {
        InitializeComponent();
        Model = new SendEmailComposeSendDialogViewModel(
            session,
            scheduleEmailsEnabled);
        DataContext = Model;
    }

    private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private async void Confirm_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        await AcceptAsync();
    }

    /// <summary>
    /// Both catch blocks show the exception message under the same title and leave the window open,
    /// so the user can change options and try again.
    /// </summary>
    private async System.Threading.Tasks.Task AcceptAsync()
    {
        try
        {
            BuiltRequest = Model.BuildPrimaryRequest();
            DialogResult = true;
            Close();
        }
        catch (SendEmailComposeCampaignPayload.BuildException ex)
        {
            await AppDialogs.ShowAlertOnHostAsync(DialogHost, "Can't send", ex.Message);
        }
        catch (Exception ex)
        {
            await AppDialogs.ShowAlertOnHostAsync(DialogHost, "Can't send", ex.Message);
        }
    }
}
