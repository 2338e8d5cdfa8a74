/*
 * Shared view-model state for busy flags, titles and error messages. The helpers here re-raise
 * derived properties that the generated setters do not, and they turn exceptions into user-facing
 * error text.
 */
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Helpers;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.ViewModels;

public abstract partial class BaseViewModel : ObservableObject
{
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _title;
    [ObservableProperty] private string _errorMessage;

    public bool IsNotBusy => !IsBusy;
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>
    /// IsNotBusy depends on IsBusy, so it is raised here together with it.
    /// </summary>
    protected void SetBusy(bool value)
    {
        IsBusy = value;
        OnPropertyChanged(nameof(IsNotBusy));
    }

    protected void ClearError()
    {
        ErrorMessage = null;
        OnPropertyChanged(nameof(HasError));
    }

    public void SetError(string message)
    {
        ErrorMessage = message;
        OnPropertyChanged(nameof(HasError));
    }

    /// <summary>
    /// Returns false only for cancellation, and then sets no error. Non-fatal network exceptions
    /// are logged as warnings with a message built from the exception. Any other exception is
    /// logged as an error and shows the fallback text, or the generic network message if the
    /// fallback is blank.
    /// </summary>
    protected bool TrySetNetworkError(
        Exception ex,
        ILogger logger,
        string fallbackActionMessage,
        string logMessage)
    {
        ArgumentNullException.ThrowIfNull(ex);
        ArgumentNullException.ThrowIfNull(logger);

        if (ex is OperationCanceledException) return false;

        if (NonFatalNetworkException.Is(ex))
        {
            logger.LogWarning(ex, "{Message}", logMessage);
            SetError(UserFacingNetworkMessage.ForFailure(ex, fallbackActionMessage));
            return true;
        }

        logger.LogError(ex, "{Message}", logMessage);
        SetError(string.IsNullOrWhiteSpace(fallbackActionMessage)
            ? UserFacingNetworkMessage.GenericNetwork
            : fallbackActionMessage);
        return true;
    }
}
