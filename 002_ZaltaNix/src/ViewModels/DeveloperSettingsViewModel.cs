/*
 * Backs a developer settings screen that loads current values from the settings service in its
 * constructor, lets the user edit them, and writes them back when ApplyAsync runs. Two
 * prompt-for-customer overrides are stored with an "inactive" form: a -1 sentinel for the timeout
 * and an absent key for the visibility flag. When the environment or region differs from the
 * values captured at construction, applying also stops data sync, logs out, clears Windows Hello
 * credentials and sync state, and returns to login. Cache clearing and size reporting run
 * file-system work on background threads.
 */
using System;
using System.IO;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Helpers;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZaltaNix.ViewModels;

/// <summary>
/// Developer settings ViewModel for testing and debugging.
/// </summary>
public sealed partial class DeveloperSettingsViewModel : BaseViewModel
{
    private readonly ISettingsService _settings;
    private readonly IAuthenticationService _authService;
    private readonly ZaltaNixDbContext _dbContext;
    private readonly CrmDataService _crmDataService;
    private readonly ILogger<DeveloperSettingsViewModel> _logger;
    /// <summary>
    /// Snapshots taken once in the constructor; EndpointChanged compares the editable properties
    /// against these rather than against the settings service.
    /// </summary>
    private readonly string _originalEnvironment;
    private readonly string _originalRegion;

    [ObservableProperty]
    public partial bool UseFullScreenDownloadOverlay { get; set; } = true;

    [ObservableProperty]
    public partial int ConcurrentDownloads { get; set; } = Constants.DefaultConcurrentDownloads;

    [ObservableProperty]
    public partial string Environment { get; set; }

    [ObservableProperty]
    public partial string Region { get; set; }

    [ObservableProperty]
    public partial string CacheSize { get; set; } = "Calculating...";

    [ObservableProperty]
    public partial bool IsTimeoutOverrideActive { get; set; }

    [ObservableProperty]
    public partial int PromptTimeoutOverride { get; set; }

    [ObservableProperty]
    public partial int TeamDefaultTimeoutMinutes { get; set; }

    [ObservableProperty]
    public partial bool IsPromptVisibilityOverrideActive { get; set; }

    [ObservableProperty]
    public partial bool PromptVisibilityOverride { get; set; } = true;

    public IReadOnlyList<string> Environments { get; } = ["Production", "Staging", "Development", "NGROK"];
    public IReadOnlyList<string> Regions { get; } = ["global", "eu"];

    public DeveloperSettingsViewModel(
        ISettingsService settings,
        IAuthenticationService authService,
        ZaltaNixDbContext dbContext,
        CrmDataService crmDataService,
        ILogger<DeveloperSettingsViewModel> logger)
    {
        _settings = settings;
        _authService = authService;
        _dbContext = dbContext;
        _crmDataService = crmDataService;
        _logger = logger;
        // Chained assignment sets both the bound property and its snapshot, so EndpointChanged
        // starts out false.
        Environment = _originalEnvironment = settings.Environment;
        Region = _originalRegion = settings.Region;
        ConcurrentDownloads = settings.ConcurrentDownloads;
        UseFullScreenDownloadOverlay = settings.GetValue("use_fullscreen_download_overlay", defaultValue: true);
        TeamDefaultTimeoutMinutes = settings.PromptForCustomerTimeoutMinutes;
        // A stored value of -1, or no stored value, means no timeout override is active.
        var overrideValue = settings.GetValue("dev_prompt_for_customer_timeout_minutes_override", defaultValue: -1);
        IsTimeoutOverrideActive = overrideValue != -1;
        // With no override and a team default of 15, the editor shows 15; with a stored override
        // of 5, it shows 5 and the override is active.
        PromptTimeoutOverride = overrideValue == -1 ? TeamDefaultTimeoutMinutes : overrideValue;

        // Reading as a nullable bool lets a missing key come back as null, which marks the
        // visibility override inactive while the toggle defaults to true.
        var visibilityOverride = settings.GetValue<bool?>("dev_prompt_for_customer_before_session_override", defaultValue: null);
        IsPromptVisibilityOverrideActive = visibilityOverride.HasValue;
        PromptVisibilityOverride = visibilityOverride ?? true;

        // Started without awaiting; CacheSize shows "Calculating..." until it finishes, and
        // failures end as "Unknown" inside the method.
        _ = CalculateCacheSizeAsync();
    }

    public bool EndpointChanged => Environment != _originalEnvironment || Region != _originalRegion;

    [RelayCommand]
    private async Task ApplyAsync()
    {
        _settings.ConcurrentDownloads = ConcurrentDownloads;
        await _settings.SetValueAsync("use_fullscreen_download_overlay", UseFullScreenDownloadOverlay);
        // Debug mode is switched on whenever these settings are applied.
        await _settings.SetValueAsync("isDebugMode", true);

        if (IsTimeoutOverrideActive)
        {
            await _settings.SetValueAsync("dev_prompt_for_customer_timeout_minutes_override", PromptTimeoutOverride);
        }
        else
        {
            // Writing the -1 sentinel turns the override off in the form the constructor reads
            // back.
            await _settings.SetValueAsync("dev_prompt_for_customer_timeout_minutes_override", -1);
        }

        if (IsPromptVisibilityOverrideActive)
        {
            await _settings.SetValueAsync("dev_prompt_for_customer_before_session_override", PromptVisibilityOverride);
        }
        else
        {
            // The key is removed instead of written, so the constructor's null default marks the
            // override inactive.
            await _settings.RemoveAsync("dev_prompt_for_customer_before_session_override");
        }

        // The new endpoint is saved before logout so the next login uses it.
        if (EndpointChanged)
        {
            _settings.Environment = Environment;
            _settings.Region = Region;

            // Stop sync service before processing logout
            var syncService = App.GetService<DataAutoSyncService>();
            // Sync is stopped first so it does not keep running while the session is torn down
            // below.
            syncService.Stop();

            await _authService.LogoutAsync();
            await App.GetService<WindowsHelloService>().ClearCredentialsAsync();

            // Clear the sync flag so fresh data download happens on next login
            var presentationDataService = App.GetService<PresentationDataService>();
            // Resetting the sync flag and change tracker makes the next login download fresh data
            // for the new endpoint.
            presentationDataService.ResetSyncFlag();
            presentationDataService.ClearChangeTracker();

            App.ReturnToLogin();
        }
    }

    [RelayCommand]
    private async Task ClearCustomerCacheAsync()
    {
        // Local selection state is cleared before the CRM call, so it is cleared even when that
        // call fails.
        CustomerSelectionState.Clear();

        try
        {
            await _crmDataService.ClearCurrentCustomersAsync();
        }
        catch (Exception ex)
        {
            // A failed CRM clear is only logged.
            _logger.LogWarning(ex, "Failed to clear CRM customers");
        }
    }

    [RelayCommand]
    private async Task ClearCacheAsync()
    {
        // Only the cache folder's top-level files and subfolders are deleted; subfolders go
        // recursively, and an item that cannot be deleted is skipped.
        await Task.Run(() =>
        {
            foreach (var file in Directory.GetFiles(ZaltaNixPaths.CacheFolder))
            {
                try { File.Delete(file); } catch { }
            }
            foreach (var dir in Directory.GetDirectories(ZaltaNixPaths.CacheFolder))
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        });

        // Refreshes the displayed size after deletion.
        await CalculateCacheSizeAsync();
    }

    private async Task CalculateCacheSizeAsync()
    {
        try
        {
            // The reported figure adds the local folder to the cache folder, so it does not fall
            // to zero after clearing the cache.
            var cacheSize = await Task.Run(() => CalculateFolderSize(ZaltaNixPaths.CacheFolder));
            var localSize = await Task.Run(() => CalculateFolderSize(ZaltaNixPaths.LocalFolder));
            var totalSize = cacheSize + localSize;
            CacheSize = FormatBytes(totalSize);
        }
        catch
        {
            CacheSize = "Unknown";
        }
    }

    private static ulong CalculateFolderSize(string path)
    {
        // A missing folder counts as zero bytes.
        if (!Directory.Exists(path))
        {
            return 0;
        }

        ulong size = 0;
        foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
        {
            try
            {
                // Sums file lengths across every subdirectory; a file that throws while being read
                // is left out of the total.
                size += (ulong)new FileInfo(file).Length;
            }
            catch
            {
                // Skip inaccessible files
            }
        }

        return size;
    }

    /// <summary>
    /// Integer division truncates, so 1536 bytes shows as "1 KB" and 1048575 bytes as "1023 KB".
    /// </summary>
    private static string FormatBytes(ulong bytes) => bytes switch
    {
        < 1024ul => $"{bytes} B",
        < 1048576ul => $"{bytes / 1024ul} KB",
        < 1073741824ul => $"{bytes / 1048576ul} MB",
        _ => $"{bytes / 1073741824ul} GB"
    };
}
