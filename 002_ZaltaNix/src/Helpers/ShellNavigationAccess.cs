using ZaltaNix.Contracts;

namespace ZaltaNix.Helpers;

/// <summary>
/// Whole-subscription shell access — distinct from <see cref="PermissionHelper"/> (per-file).
/// </summary>
public static class ShellNavigationAccess
{
    /// <summary>
    /// Both subscription flags must be on; either one off hides Send Email.
    /// </summary>
    public static bool CanSendEmail(bool sendEmailButtonEnabled, bool canSendEmails) =>
        sendEmailButtonEnabled && canSendEmails;

    public static bool CanSendEmail(ISettingsService settings) =>
        CanSendEmail(settings.SendEmailButtonEnabled, settings.CanSendEmails);

    /// <summary>
    /// Send to the current file: subscription flags plus per-file access from /v2/presentations.
    /// </summary>
    public static bool CanBeSentViaEmail(bool sendEmailButtonEnabled, bool canSendEmails, bool canBeSharedViaEmail) =>
        CanSendEmail(sendEmailButtonEnabled, canSendEmails) && canBeSharedViaEmail;

    public static bool CanBeSentViaEmail(ISettingsService settings, bool canBeSharedViaEmail) =>
        CanSendEmail(settings) && canBeSharedViaEmail;
}
