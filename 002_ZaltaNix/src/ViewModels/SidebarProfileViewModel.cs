/*
 * Fills a sidebar profile display from the user database and settings, and runs the profile menu's
 * problem-report and sign-out actions. RefreshAsync reads the user row matching the settings user
 * id, or else the row flagged as current user. It derives the display name, initials, email line
 * and team-switch flag through SidebarProfileIdentity, then passes the photo URL to
 * ApplyPhotoAsync, which loads the avatar through the image cache. A version counter lets only the
 * latest of overlapping refreshes write its results. The constructor subscribes to the static
 * PhotoChanged event, so Dispose must be called to unsubscribe.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.ViewModels;

/// <summary>Sidebar profile avatar, email line, and profile menu actions.</summary>
public sealed partial class SidebarProfileViewModel : BaseViewModel, IDisposable
{
    /// <summary>
    /// The same width goes to both the memory lookup and the decode request.
    /// </summary>
    private const int AvatarDecodeWidthPx = 96;

    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ISettingsService _settings;
    private readonly HelpScoutSupportService _helpScout;
    private readonly ImageCacheService _images;
    private readonly IAppDialogs _dialogs;
    private readonly ISessionSignOut _signOut;
    private readonly ILogger<SidebarProfileViewModel> _logger;
    /// <summary>
    /// Incremented at the start of each RefreshAsync. A refresh whose captured value no longer
    /// matches has been overtaken and drops its results. For example, refresh A gets 1 and refresh
    /// B gets 2. When A's query finishes, the counter reads 2, so A returns.
    /// </summary>
    private int _refreshVersion;
    /// <summary>
    /// URL last handed to ApplyPhotoAsync. It is compared to skip reloading an unchanged avatar and
    /// is reused by ReloadPhotoAsync.
    /// </summary>
    private string? _photoUrl;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MenuAutomationName))]
    private string _displayName = Strings.Shell_Profile_Account;

    [ObservableProperty]
    private string _initials = "?";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasEmailLine))]
    private string? _emailLine;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPhoto))]
    private BitmapImage? _photo;

    [ObservableProperty]
    private bool _hasMultipleTeams;

    public bool HasPhoto => Photo is not null;

    public bool HasEmailLine => !string.IsNullOrEmpty(EmailLine);

    public string MenuAutomationName =>
        string.Format(Strings.Shell_Profile_MenuNameFormat, DisplayName);

    public SidebarProfileViewModel(
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ISettingsService settings,
        HelpScoutSupportService helpScout,
        ImageCacheService images,
        IAppDialogs dialogs,
        ISessionSignOut signOut,
        ILogger<SidebarProfileViewModel> logger)
    {
        _dbFactory = dbFactory;
        _settings = settings;
        _helpScout = helpScout;
        _images = images;
        _dialogs = dialogs;
        _signOut = signOut;
        _logger = logger;

        // Until the first refresh completes, the fallback account label and its initials are
        // shown.
        DisplayName = Strings.Shell_Profile_Account;
        Initials = SidebarProfileIdentity.Initials(DisplayName);
        // The team count is read from settings, with 1 as the default.
        HasMultipleTeams = SidebarProfileIdentity.CanSwitchTeams(_settings.GetValue("user_team_count", 1));
        SidebarProfileIdentity.PhotoChanged += OnIdentityPhotoChanged;
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default, bool forcePhotoReload = false)
    {
        var version = Interlocked.Increment(ref _refreshVersion);
        try
        {
            await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
            var users = db.Users.AsNoTracking();
            var userId = _settings.UserId;
            // A null settings user id skips the id lookup. Either a null id or no matching row
            // falls through to the IsCurrentUser query below.
            var user = userId is { } id
                ? await users
                    .Where(u => u.Id == id)
                    .Select(u => new { u.Name, u.Email, u.PhotoUrl })
                    .FirstOrDefaultAsync(cancellationToken)
                : null;
            user ??= await users
                .Where(u => u.IsCurrentUser)
                .Select(u => new { u.Name, u.Email, u.PhotoUrl })
                .FirstOrDefaultAsync(cancellationToken);

            // Checked after the database awaits and before any property is written, so a stale
            // refresh leaves a newer refresh's values in place.
            if (version != Volatile.Read(ref _refreshVersion))
                return;

            // With no user row, both name and email are null, and Strings.Shell_Profile_Account is
            // passed as the fallback value.
            var displayName = SidebarProfileIdentity.DisplayName(user?.Name, user?.Email, Strings.Shell_Profile_Account);
            var initials = SidebarProfileIdentity.Initials(displayName);
            var emailLine = SidebarProfileIdentity.EmailLine(displayName, user?.Email);
            var photoUrl = SidebarProfileIdentity.PhotoUrl(user?.PhotoUrl);
            var hasMultipleTeams = SidebarProfileIdentity.CanSwitchTeams(_settings.GetValue("user_team_count", 1));

            DisplayName = displayName;
            Initials = initials;
            EmailLine = emailLine;
            HasMultipleTeams = hasMultipleTeams;
            await ApplyPhotoAsync(photoUrl, forcePhotoReload, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Ignore
        }
        catch (Exception ex)
        {
            // A failure before the assignments leaves the previously shown identity values
            // unchanged.
            _logger.LogWarning(ex, "Sidebar profile identity refresh failed");
        }
    }

    /// <summary>
    /// Forces the current URL to be evicted from the cache and loaded again.
    /// </summary>
    public Task ReloadPhotoAsync(CancellationToken cancellationToken = default) =>
        ApplyPhotoAsync(_photoUrl, forceReload: true, cancellationToken);

    /// <summary>
    /// An event handler must be async void. RefreshAsync catches its exceptions internally, so none
    /// escape here.
    /// </summary>
    private async void OnIdentityPhotoChanged(object? sender, EventArgs e) =>
        await RefreshAsync(forcePhotoReload: true);

    public void Dispose() => SidebarProfileIdentity.PhotoChanged -= OnIdentityPhotoChanged;

    [RelayCommand]
    private void ReportProblem() =>
        _helpScout.OpenReportProblem(Application.Current?.MainWindow, null);

    [RelayCommand]
    private async Task SignOutAsync()
    {
        // Blocks a second sign-out while one is running.
        if (IsBusy)
            return;

        if (!await _dialogs.ConfirmAsync(
                Strings.Settings_SignOut_ConfirmTitle,
                Strings.Settings_SignOut_ConfirmMessage,
                Strings.Settings_SignOut,
                destructive: true))
        {
            return;
        }

        SetBusy(true);
        try
        {
            await _signOut.SignOutAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during profile sign-out");
            // Shows the failure message through the base class's SetError.
            SetError($"Logout error: {ex.Message}");
        }
        finally
        {
            // Busy is cleared on both success and failure, so the command can run again.
            SetBusy(false);
        }
    }

    private async Task ApplyPhotoAsync(string? photoUrl, bool forceReload, CancellationToken cancellationToken)
    {
        // Skips the load when the URL is ordinally equal to the last one and a photo is loaded. A
        // null Photo, for example after a failed load, forces a retry.
        if (!forceReload &&
            string.Equals(photoUrl, _photoUrl, StringComparison.Ordinal) &&
            Photo is not null)
        {
            return;
        }

        // Eviction happens only on forced reloads, so the lookups below miss the cache and load
        // again.
        if (forceReload && !string.IsNullOrEmpty(photoUrl))
            _images.Evict(photoUrl);

        // Recorded before loading, even if the load later fails. A null Photo still makes the next
        // call retry.
        _photoUrl = photoUrl;

        if (string.IsNullOrEmpty(photoUrl))
        {
            Photo = null;
            return;
        }

        try
        {
            // A memory hit sets the photo without awaiting a decode.
            if (_images.TryGetFromMemory(photoUrl, AvatarDecodeWidthPx, out var cached)
                && cached is not null)
            {
                Photo = cached;
                return;
            }

            var decoded = await _images.GetDecodedBitmapAsync(
                photoUrl,
                AvatarDecodeWidthPx,
                cancellationToken);
            // If cancellation was requested while decoding, the result is discarded and Photo
            // keeps its prior value.
            if (cancellationToken.IsCancellationRequested)
                return;
            Photo = decoded;
        }
        catch (Exception ex)
        {
            // A load failure clears Photo so HasPhoto turns false.
            _logger.LogWarning(ex, "Sidebar profile photo load failed");
            Photo = null;
        }
    }
}
