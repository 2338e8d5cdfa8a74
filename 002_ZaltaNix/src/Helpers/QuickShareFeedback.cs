/*
 * Fixed titles and messages for Quick Share dialogs, plus a helper that ends a window whether or
 * not it was opened modally.
 */
namespace ZaltaNix.Helpers;

using System.Windows;

/// <summary>User-visible copy and window results for Quick Share.</summary>
public static class QuickShareFeedback
{
    public const string SuccessTitle = "Quick Share";
    public const string ValidationTitle = "Check recipients";
    public const string SendFailedTitle = "Couldn't send";
    public const string InvalidEmail = "Enter a valid email address.";
    public const string NoRecipients = "Add at least one recipient.";

    public static string SuccessMessage(int recipientCount)
    {
        // Zero or negative counts throw. A count of 1 gives "1 email sent!" and 3 gives "3 emails
        // sent!".
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(recipientCount);
        if (recipientCount == 1)
            return "1 email sent!";
        return $"{recipientCount} emails sent!";
    }

    public static string SendFailed(string? detail)
    {
        // Null or whitespace detail falls back to the message without a suffix.
        string trimmed = (detail ?? string.Empty).Trim();
        if (trimmed.Length > 0)
            return "Could not send Quick Share: " + trimmed;
        return "Could not send Quick Share.";
    }

    public static string AlreadyAdded(string email) =>
        email + " is already in the recipient list.";

    /// <summary>
    /// Sets <see cref="Window.DialogResult"/> when allowed; closes non-modal windows otherwise.
    /// </summary>
    public static void TrySetDialogResult(Window window, bool result)
    {
        ArgumentNullException.ThrowIfNull(window);
        // WPF throws InvalidOperationException when DialogResult is set on a window not shown with
        // ShowDialog. In that case the window is closed instead, unless it is not loaded.
        try
        {
            window.DialogResult = result;
        }
        catch (InvalidOperationException)
        {
            if (window.IsLoaded)
                window.Close();
        }
    }

    public static void TryAcceptDialog(Window window) => TrySetDialogResult(window, true);
}
