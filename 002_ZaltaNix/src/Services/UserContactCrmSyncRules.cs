namespace ZaltaNix.Services;

/// <summary>Text rules for the CRM contact sync shown on the Contacts page.</summary>
public static class UserContactCrmSyncRules
{
    /// <summary>Trimmed alert text, or null when there is nothing to show.</summary>
    public static string? Trimmed(string? alert) =>
        string.IsNullOrWhiteSpace(alert) ? null : alert.Trim();

    /// <summary>Progress line while the CRM sync runs; a blank name reads as "CRM".</summary>
    public static string SyncingFrom(string? displayName) =>
        $"Syncing contacts from {(string.IsNullOrWhiteSpace(displayName) ? "CRM" : displayName.Trim())}…";
}
