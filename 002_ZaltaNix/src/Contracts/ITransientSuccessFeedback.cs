/*
 * Declares a way to show a success message, with an optional title.
 */
namespace ZaltaNix.Contracts;

public interface ITransientSuccessFeedback
{
    void ShowSuccess(string message, string? title = null);
}
