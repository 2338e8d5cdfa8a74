namespace ZaltaNix.Helpers;

/// <summary>
/// Campaign nav + screen gate — campaigns must be enabled and sending e-mails allowed.
/// </summary>
public static class CampaignsAccess
{
    public static bool IsAvailable(bool campaignsEnabled, bool canSendEmails) =>
        campaignsEnabled && canSendEmails;
}
