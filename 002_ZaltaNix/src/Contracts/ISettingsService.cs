/*
 * Declares app settings: API connection values, user and team ids, download and update options,
 * cache path and version, a generic key-value store, a contacts sync timestamp and many team
 * feature flags.
 */
namespace ZaltaNix.Contracts;

public interface ISettingsService
{
    string ApiEndpoint { get; }
    string ApiToken { get; set; }
    string? Environment { get; set; }
    string Region { get; set; }
    int DefaultTimeout { get; }
    bool HasApiToken { get; }

    /// <summary>
    /// UserId and TeamId are nullable, so callers must handle a missing value.
    /// </summary>
    int? UserId { get; set; }
    int? TeamId { get; set; }
    int ConcurrentDownloads { get; set; }
    bool CheckForUpdatesAutomatically { get; set; }

    string CachePath { get; }
    string AppVersion { get; }

    Task ClearApiTokenAsync();
    /// <summary>
    /// Reads are synchronous while writes and removals return tasks; GetValue takes a fallback and
    /// may return null.
    /// </summary>
    T? GetValue<T>(string key, T? defaultValue = default);
    Task SetValueAsync<T>(string key, T value);
    Task RemoveAsync(string key);

    long GetUserContactsSyncedAt();
    Task SetUserContactsSyncedAtAsync(long timestamp);

    bool CrmEnabled { get; set; }
    bool ShowCustomerButton { get; set; }
    bool PromptForCustomerBeforeSession { get; set; }
    int PromptForCustomerTimeoutMinutes { get; set; }
    bool CanUseHaystack { get; set; }
    bool CanVerifyEmails { get; set; }
    bool CanUseMetabase { get; set; }
    bool CanAttendEvents { get; set; }
    bool CanSendSms { get; set; }
    bool CanSendEmails { get; set; }
    bool SendEmailButtonEnabled { get; set; }
    bool CanUseCampaigns { get; set; }
    bool EmailFragmentsEnabled { get; set; }
    bool CanUseContactScanner { get; set; }
    bool CanScanBadges { get; set; }
    string? ContactScannerLanguage { get; set; }

    /// <summary>
    /// FlushPending is synchronous, unlike the SetValueAsync and RemoveAsync writes.
    /// </summary>
    void FlushPending();
}
