// Stand-in for WPF-UI (not served by NuGet here): shows ContentDialogs in the window's ContentDialogHost.
using Wpf.Ui.Controls;

namespace Wpf.Ui;

public interface IContentDialogService
{
    void SetDialogHost(ContentDialogHost dialogHost);

    ContentDialogHost? GetDialogHostEx();

    Task<ContentDialogResult> ShowAsync(ContentDialog dialog, CancellationToken cancellationToken);
}

public class ContentDialogService : IContentDialogService
{
    private ContentDialogHost? _dialogHost;

    public void SetDialogHost(ContentDialogHost dialogHost) => _dialogHost = dialogHost;

    public ContentDialogHost? GetDialogHostEx() => _dialogHost;

    /// <summary>Shows <paramref name="dialog"/> in its own host, or in the service's host when it has none.</summary>
    public Task<ContentDialogResult> ShowAsync(ContentDialog dialog, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(dialog);
        dialog.DialogHost ??= _dialogHost
            ?? throw new InvalidOperationException("No ContentDialogHost was set; call SetDialogHost first.");
        return dialog.ShowAsync(cancellationToken);
    }
}
