/*
 * Opens the report-a-problem dialog: picks an owner window, defaulting to the application's main
 * window, passes it to ScreenCaptureService.CaptureWindow before the dialog appears, then shows a
 * modal HelpTicketDialog with the optional subject.
 */
using System.Windows;
using ZaltaNix.Helpers;
using ZaltaNix.Views.HelpScout;

namespace ZaltaNix.Services;

public sealed class HelpScoutSupportService
{
    public void OpenReportProblem(Window? owner, string? prefilledSubject = null)
    {
        Window resolvedOwner = ResolveOwner(owner);
        ScreenCaptureService.CaptureWindow(resolvedOwner);

        var dialog = new HelpTicketDialog(prefilledSubject) { Owner = resolvedOwner };
        dialog.ShowDialog();
    }

    private static Window ResolveOwner(Window? owner) =>
        owner ?? Application.Current.MainWindow;
}
