namespace ZaltaNix.Contracts;

public interface IAppDialogs
{
    /// <summary>
    /// Returns true only when the user picks the primary action; destructive styles it as a delete.
    /// isDefaultConfirm false keeps Enter off the primary action.
    /// </summary>
    Task<bool> ConfirmAsync(string title, string message, string? primaryText = null, bool destructive = false, string? closeText = null, CancellationToken cancellationToken = default, bool isDefaultConfirm = true);

    Task AlertAsync(string title, string message, string? closeText = null, CancellationToken cancellationToken = default);

    Task<bool> ConfirmDeleteAttendeeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the entered text, or null when the user closes the prompt without confirming.
    /// </summary>
    Task<string?> PromptAsync(string title, string prompt, int maxLength, string? primaryText = null, string? closeText = null, CancellationToken cancellationToken = default);
}
