// Stand-in for WPF-UI (not served by NuGet here): shows snackbar messages in the SnackbarPresenter it was given.
using Wpf.Ui.Controls;

namespace Wpf.Ui;

public interface ISnackbarService
{
    TimeSpan DefaultTimeOut { get; set; }

    void SetSnackbarPresenter(SnackbarPresenter contentPresenter);

    SnackbarPresenter? GetSnackbarPresenter();

    void Show(string title, string message, ControlAppearance appearance, IconElement? icon, TimeSpan timeout);
}

public class SnackbarService : ISnackbarService
{
    private SnackbarPresenter? _presenter;

    /// <summary>How long a message stays when <see cref="Show"/> is given no positive timeout.</summary>
    public TimeSpan DefaultTimeOut { get; set; } = TimeSpan.FromSeconds(5);

    public void SetSnackbarPresenter(SnackbarPresenter contentPresenter) => _presenter = contentPresenter;

    public SnackbarPresenter? GetSnackbarPresenter() => _presenter;

    public void Show(string title, string message, ControlAppearance appearance, IconElement? icon, TimeSpan timeout)
    {
        if (_presenter is null)
            throw new InvalidOperationException("No SnackbarPresenter was set; call SetSnackbarPresenter first.");
        _presenter.Show(title, message, appearance, icon, timeout > TimeSpan.Zero ? timeout : DefaultTimeOut);
    }
}
