/*
 * Holds the app's compile-time constants: API base URLs, environment and region names, network
 * timeouts, the database file name, preference key strings, defaults and paging limits.
 * GetApiEndpoint is the only logic. It turns an environment name and a region into one of the
 * eight base URLs.
 */
namespace ZaltaNix.Helpers;

/// <summary>
/// Kept as a static class + const fields so the values are compile-time constants usable in
/// attributes, pattern labels, and <c>const</c> initializers.
/// </summary>
public static class Constants
{
    /// <summary>
    /// There are eight URLs, one for each of four environments times two regions. GetApiEndpoint
    /// picks a global or EU variant, so a new environment needs both URLs and a new switch arm.
    /// </summary>
    public const string ApiBaseUrlProduction = "https://app.zaltanix.example";
    public const string ApiBaseUrlStaging = "https://staging.zaltanix.example";
    public const string ApiBaseUrlDevelopment = "https://dev.zaltanix.example";
    public const string ApiBaseUrlNgrok = "https://ngrok.zaltanix.example";
    public const string ApiBaseUrlProductionEu = "https://eu.zaltanix.example";
    public const string ApiBaseUrlStagingEu = "https://staging-eu.zaltanix.example";
    public const string ApiBaseUrlDevelopmentEu = "https://dev-eu.zaltanix.example";
    public const string ApiBaseUrlNgrokEu = "https://ngrok-eu.zaltanix.example";

    /// <summary>
    /// The switch in GetApiEndpoint matches these values exactly and is case-sensitive. For
    /// example, "ngrok" in lower case does not match "NGROK" and falls through to the production
    /// URL.
    /// </summary>
    public const string EnvironmentProduction = "Production";
    public const string EnvironmentStaging = "Staging";
    public const string EnvironmentDevelopment = "Development";
    public const string EnvironmentNgrok = "NGROK";

    /// <summary>
    /// Only an exact match of "eu" selects the EU URLs. Given "EU", null or any other value, isEu
    /// is false and the global URL is used.
    /// </summary>
    public const string RegionGlobal = "global";
    public const string RegionEu = "eu";

    /// <summary>Call/connect timeout only.</summary>
    public const int NetworkTimeout = 30;

    /// <summary>Response read and request write timeouts.</summary>
    public const int NetworkReadTimeout = 60;

    /// <summary>
    /// The summary above NetworkReadTimeout covers this value as well: reads and writes both get
    /// 60, twice the connect timeout of 30.
    /// </summary>
    public const int NetworkWriteTimeout = 60;

    public const string DatabaseName = "zaltanix.db";

    /// <summary>
    /// These keys are used exactly as spelled. Most are snake_case, while a few (network quality
    /// banner, metered updates, debug mode, SMS onboarding) are camelCase.
    /// </summary>
    public const string PrefApiToken = "api_token";
    public const string PrefDeviceUuid = "device_uuid";
    public const string PrefEnvironment = "environment";
    public const string PrefRegion = "region";
    public const string PrefUserId = "user_id";
    public const string PrefTeamId = "team_id";
    public const string PrefIsLoggedIn = "is_logged_in";
    public const string PrefConcurrentDownloads = "concurrent_downloads";
    public const string PrefCheckForUpdatesAutomatically = "check_for_updates_automatically";
    public const string PrefLastVelopackUpdateCheckUtc = "last_velopack_update_check_utc";
    public const string PrefAppearanceMode = "appearance_mode";
    public const string PrefAppLanguage = "app_language";
    public const string PrefSyncFrequency = "sync_frequency";
    public const string PrefLastSyncDate = "last_sync_date";
    public const string PrefNetworkQualityBannerEnabled = "networkQualityBannerEnabled";
    public const string PrefAllowPresentationUpdatesOnMetered = "allowPresentationUpdatesOnMetered";
    public const string PrefIsDebugMode = "isDebugMode";
    public const string PrefUseFullScreenDownloadOverlay = "use_fullscreen_download_overlay";
    public const string PrefDevPromptTimeoutOverride = "dev_prompt_for_customer_timeout_minutes_override";
    public const string PrefDevPromptVisibilityOverride = "dev_prompt_for_customer_before_session_override";

    public const string PrefUserTeamCount = "user_team_count";
    public const string PrefContentViewModeGrid = "content_view_mode_grid";
    public const string PrefContentFolderTreeOpen = "content_folder_tree_open";
    public const string PrefPlaylistLibrarySyncedTeamId = "playlist_library_synced_team_id";
    public const string PrefExportSaveDirectory = "export_save_directory";
    public const string PrefMainWindowHasPlacement = "main_window_has_placement";
    public const string PrefMainWindowMaximized = "main_window_maximized";
    public const string PrefMainWindowLeft = "main_window_left";
    public const string PrefMainWindowTop = "main_window_top";
    public const string PrefMainWindowWidth = "main_window_width";
    public const string PrefMainWindowHeight = "main_window_height";
    public const string PrefTaskbarPinPromptCompleted = "taskbar_pin_prompt_completed";

    /// <summary>
    /// Set once SMS opt-in onboarding has been shown.
    /// </summary>
    public const string PrefHasSmsOptInOnboardingShown = "hasSMSOptInOnboardingShown";
    public const string AppUserModelId = "ZaltaNix.Desktop";

    /// <summary>
    /// Here 4 and true are defaults, meaning fallbacks for the matching Pref keys above.
    /// </summary>
    public const int DefaultConcurrentDownloads = 4;
    public const bool DefaultCheckForUpdatesAutomatically = true;
    public const int SyncChunkSize = 2500;

    public const int DefaultTimeoutMinutes = 10;
    /// <summary>
    /// The default of 25 sits below the cap of 250.
    /// </summary>
    public const int DefaultPageSize = 25;
    public const int MaxPageSize = 250;

    /// <summary>
    /// Example: ("Staging", "eu") returns the staging-eu URL. ("QA", "global") matches no arm, so
    /// the discard arm returns the production URL. An unknown environment still honours the region,
    /// so ("QA", "eu") yields the production EU URL.
    /// </summary>
    public static string GetApiEndpoint(string environment, string region)
    {
        // A null region compares unequal to "eu", so it gives the global URL and not an exception.
        // A null environment likewise reaches the discard arm.
        var isEu = region == RegionEu;
        return environment switch
        {
            EnvironmentProduction => isEu ? ApiBaseUrlProductionEu : ApiBaseUrlProduction,
            EnvironmentStaging => isEu ? ApiBaseUrlStagingEu : ApiBaseUrlStaging,
            EnvironmentDevelopment => isEu ? ApiBaseUrlDevelopmentEu : ApiBaseUrlDevelopment,
            EnvironmentNgrok => isEu ? ApiBaseUrlNgrokEu : ApiBaseUrlNgrok,
            _ => isEu ? ApiBaseUrlProductionEu : ApiBaseUrlProduction,
        };
    }
}
