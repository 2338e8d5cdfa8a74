// Stand-in for WPF-UI (not served by NuGet here): the Wpf.Ui.Extensions namespace the program imports, with the
// alert shortcut of the dialog service.
using Wpf.Ui.Controls;

namespace Wpf.Ui.Extensions;

public static class ContentDialogServiceExtensions
{
    /// <summary>Shows a dialog with <paramref name="title"/>, <paramref name="message"/> and a single close button.</summary>
    public static Task<ContentDialogResult> ShowAlertAsync(
        this IContentDialogService dialogService,
        string title,
        string message,
        string closeButtonText,
        CancellationToken cancellationToken = default) =>
        dialogService.ShowAsync(
            new ContentDialog { Title = title, Content = message, CloseButtonText = closeButtonText },
            cancellationToken);
}
