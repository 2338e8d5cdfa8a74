/*
 * Backs the settings screen: it loads the user profile and team list, first from the local
 * database and then from the API, and lets the user switch team, sign out, check for updates,
 * upload diagnostic logs and pin the app to the taskbar. Preference properties are generated
 * observable fields. Their change hooks write each new value back to the settings service and
 * apply side effects such as theme, culture or the sync countdown. A one-second dispatcher timer,
 * created in the constructor and stopped in Dispose, keeps the next-sync countdown current. Team
 * switching runs as a fixed sequence: server switch, token update, local wipe, tracker reset,
 * profile reload, then full data resync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Helpers.Logging;
using Microsoft.Win32;
using ZaltaNix.Localization;
using ZaltaNix.Models;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;
using Velopack;
using Wpf.Ui.Controls;
using TaskbarPin = ZaltaNix.Helpers.TaskbarPin;

namespace ZaltaNix.ViewModels
{
    public sealed partial class SettingsViewModel : BaseViewModel, IDisposable
    {
        private readonly IAuthenticationService _authService;
        private readonly ISettingsService _settings;
        private readonly IZaltaNixApi _api;
        private readonly ZaltaNixDbContext _dbContext;
        private readonly ThemeService _themeService;
        private readonly LogSyncService _logSyncService;
        private readonly LogEnvironmentContext _logEnv;
        private readonly ITransientSuccessFeedback _successFeedback;
        private readonly IAppUpdateCoordinator _appUpdateCoordinator;
        private readonly IAppDialogs _dialogs;
        private readonly ISessionSignOut _sessionSignOut;
        private readonly Microsoft.Extensions.Logging.ILogger<SettingsViewModel> _logger;
        /// <summary>
        /// Ticks once per second on the dispatcher thread to recompute the sync countdown text; it
        /// runs until Dispose stops it.
        /// </summary>
        private readonly DispatcherTimer _countdownTimer;
        /// <summary>
        /// Stays false while the constructor loads the saved language, so
        /// OnSelectedLanguageRawChanged ignores that first assignment and does not re-save it,
        /// apply culture or flag a restart.
        /// </summary>
        private bool _languageReady;

        [ObservableProperty]
        private string _userEmail = Strings.Settings_Loading;

        [ObservableProperty]
        private string _userName = string.Empty;

        [ObservableProperty]
        private string _userRole = string.Empty;

        [ObservableProperty]
        private string _currentTeamName = Strings.Settings_NoTeam;

        /// <summary>
        /// Compared against the requested id in SwitchTeamAsync so that selecting the current team
        /// does nothing.
        /// </summary>
        [ObservableProperty]
        private int _currentTeamId;

        /// <summary>
        /// Replaced with a new list rather than mutated, because a plain List raises no change
        /// events of its own; assigning a new instance notifies the binding.
        /// </summary>
        [ObservableProperty]
        private List<TeamResponse> _teams = new();

        [ObservableProperty]
        private bool _hasMultipleTeams;

        /// <summary>
        /// Raw appearance, language and sync-frequency values are stored as strings and converted
        /// through the matching extension classes when used.
        /// </summary>
        [ObservableProperty]
        private string _selectedAppearanceRaw = "System";

        [ObservableProperty]
        private string _selectedLanguageRaw = "system";

        [ObservableProperty]
        private string _selectedSyncFrequencyRaw = "15m";

        [ObservableProperty]
        private bool _networkQualityBannerEnabled = true;

        [ObservableProperty]
        private bool _allowPresentationUpdatesOnMetered;

        [ObservableProperty]
        private string _syncCountdownText = string.Empty;

        [ObservableProperty]
        private bool _showSyncCountdown;

        [ObservableProperty]
        private string _appVersion = "1.0.0";

        [ObservableProperty]
        private string _appBuild = string.Empty;

        [ObservableProperty]
        private string _environment = "Production";

        [ObservableProperty]
        private string _region = string.Empty;

        [ObservableProperty]
        private string _teamInfo = string.Empty;

        [ObservableProperty]
        private string _accountInfo = string.Empty;

        [ObservableProperty]
        private string _windowsVersion = string.Empty;

        [ObservableProperty]
        private string _deviceName = string.Empty;

        [ObservableProperty]
        private string _deviceDescription = string.Empty;

        [ObservableProperty]
        private bool _checkForUpdatesAutomatically = true;

        /// <summary>
        /// Drives CanCheckForUpdates, so the update command stays disabled while a check is
        /// running.
        /// </summary>
        [ObservableProperty]
        private bool _isCheckingForUpdates;

        [ObservableProperty]
        private bool _diagnosticsEnabled;

        [ObservableProperty]
        private bool _canUploadDiagnostics;

        [ObservableProperty]
        private bool _isUploadingDiagnostics;

        [ObservableProperty]
        private string _diagnosticsCooldownText = string.Empty;

        [ObservableProperty]
        private string _taskbarPinStatusText = Strings.Settings_PinChecking;

        [ObservableProperty]
        private string _taskbarPinButtonText = Strings.Settings_Taskbar_Pin;

        /// <summary>
        /// Also serves as the CanExecute source for PinToTaskbarCommand; its change hook
        /// re-evaluates the command.
        /// </summary>
        [ObservableProperty]
        private bool _canPinToTaskbar;

        [ObservableProperty]
        private bool _isPinningToTaskbar;

        /// <summary>
        /// Severity and title of the status info bar are only set on the error path of
        /// SetStatusMessage; success messages go to transient feedback instead.
        /// </summary>
        [ObservableProperty]
        private InfoBarSeverity _statusInfoBarSeverity = InfoBarSeverity.Error;

        [ObservableProperty]
        private string _statusInfoBarTitle = Strings.Common_Error;

        /// <summary>
        /// Set once the user changes language after startup; LanguageRestartHint and
        /// RestartForLanguage cover the rest.
        /// </summary>
        [ObservableProperty]
        private bool _languageRestartRequired;

        public IReadOnlyList<AppearanceModeOption> AppearanceOptions { get; } = AppearanceModeExtensions.AllOptions;
        public IReadOnlyList<AppLanguageOption> LanguageOptions { get; } = AppLanguageExtensions.AllOptions;

        /// <summary>
        /// Starts with the non-debug option set and is replaced by RefreshSyncFrequencyOptions once
        /// the debug setting is read; it has a private setter, so changes are raised by hand.
        /// </summary>
        public IReadOnlyList<SyncFrequencyOption> SyncFrequencyOptions { get; private set; } =
            SyncFrequencyExtensions.GetVisibleOptions(false).ToList();

        /// <summary>
        /// The order matters here: preferences are read before the timer starts, and the profile
        /// and taskbar loads are started last without being awaited, so the constructor returns
        /// before either finishes.
        /// </summary>
        public SettingsViewModel(
            IAuthenticationService authService,
            ISettingsService settings,
            IZaltaNixApi api,
            ZaltaNixDbContext dbContext,
            ThemeService themeService,
            LogSyncService logSyncService,
            LogEnvironmentContext logEnv,
            ITransientSuccessFeedback successFeedback,
            IAppUpdateCoordinator appUpdateCoordinator,
            IAppDialogs dialogs,
            ISessionSignOut sessionSignOut,
            Microsoft.Extensions.Logging.ILogger<SettingsViewModel> logger)
        {
            _authService = authService;
            _settings = settings;
            _api = api;
            _dbContext = dbContext;
            _themeService = themeService;
            _logSyncService = logSyncService;
            _logEnv = logEnv;
            _successFeedback = successFeedback;
            _appUpdateCoordinator = appUpdateCoordinator;
            _dialogs = dialogs;
            _sessionSignOut = sessionSignOut;
            _logger = logger;
            Title = Strings.Settings_Title;

            // Assigns the backing field directly so the generated change hook does not run, which
            // avoids re-applying the theme that ThemeService already holds.
            _selectedAppearanceRaw = _themeService.CurrentMode.ToRawValue();
            // Goes through the property while _languageReady is still false; the hook returns
            // early, so startup never marks a restart as required.
            SelectedLanguageRaw = _settings.GetValue<string>("app_language", "system") ?? "system";
            _languageReady = true;

            // These go through the generated setters, so any stored value that differs from the
            // field default fires its change hook, which writes the same value back. A stored
            // "15m", for example, equals the default and fires nothing.
            SelectedSyncFrequencyRaw = _settings.GetValue<string>("sync_frequency", "15m") ?? "15m";
            NetworkQualityBannerEnabled = _settings.GetValue<bool>("networkQualityBannerEnabled", true);
            AllowPresentationUpdatesOnMetered = _settings.GetValue<bool>("allowPresentationUpdatesOnMetered", false);
            CheckForUpdatesAutomatically = _settings.CheckForUpdatesAutomatically;

            AppVersion = AppVersionInfo.Short;
            AppBuild = AppVersionInfo.BuildNumber;
            Environment = _settings.Environment;
            // Region is shown upper-cased whatever case the settings service returns.
            Region = _settings.Region.ToUpperInvariant();
            WindowsVersion = $"Windows {System.Environment.OSVersion.Version}";
            DeviceName = System.Environment.MachineName;
            DeviceDescription = $"{System.Environment.ProcessorCount}-core · {System.Environment.OSVersion.VersionString}";

            RefreshSyncFrequencyOptions();
            RefreshDiagnosticsState();

            // Computed once before the timer exists so the text is correct before the first
            // one-second tick.
            UpdateSyncCountdown();
            _countdownTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _countdownTimer.Tick += (_, _) => UpdateSyncCountdown();
            _countdownTimer.Start();

            // Both loads are started without awaiting. LoadUserProfileAsync catches its own
            // exceptions and reports them through TrySetNetworkError.
            LoadUserProfileAsync().ConfigureAwait(false);
            RefreshTaskbarPinStatusAsync().ConfigureAwait(false);
        }

        private void RefreshSyncFrequencyOptions()
        {
            // The isDebugMode setting decides whether GetVisibleOptions includes the extra
            // options.
            var isDebugMode = _settings.GetValue<bool>("isDebugMode", false);
            SyncFrequencyOptions = SyncFrequencyExtensions.GetVisibleOptions(isDebugMode).ToList();
            // Raised manually because SyncFrequencyOptions is an ordinary property, not a
            // generated observable one.
            OnPropertyChanged(nameof(SyncFrequencyOptions));
        }

        /// <summary>
        /// Copies the log sync service's current flags into bindable properties. It is called at
        /// startup and after every manual upload, so the view reflects the service's state rather
        /// than this view model's own assumptions.
        /// </summary>
        private void RefreshDiagnosticsState()
        {
            DiagnosticsEnabled = _logSyncService.IsEnabled;
            CanUploadDiagnostics = _logSyncService.CanUpload;
            IsUploadingDiagnostics = _logSyncService.IsUploading;

            var minutesLeft = _logSyncService.MinutesUntilNextUpload;
            // For example, 3 minutes left produces the formatted cooldown string with 3. A value
            // of 0 or less clears the text, which also hides the cooldown.
            DiagnosticsCooldownText = minutesLeft > 0
                ? Strings.Format("Settings_Diagnostics_Cooldown", minutesLeft)
                : string.Empty;
        }

        [RelayCommand]
        private void RestartForLanguage() => AppLanguageExtensions.RestartProcess();

        [RelayCommand(CanExecute = nameof(CanCheckForUpdates))]
        private async Task CheckForUpdatesAsync()
        {
            IsCheckingForUpdates = true;
            // The flag is changed first so that CanCheckForUpdates returns false when the command
            // re-queries it, which disables the button during the check.
            CheckForUpdatesCommand.NotifyCanExecuteChanged();
            try
            {
                // The update dialog's owner is the active window if one exists, otherwise the main
                // window. It is null if there is no current Application.
                var owner = System.Windows.Application.Current?.Windows
                    .OfType<System.Windows.Window>()
                    .FirstOrDefault(w => w.IsActive)
                    ?? System.Windows.Application.Current?.MainWindow;

                await _appUpdateCoordinator.RunManualCheckAsync(owner);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Manual update check failed");
                // Failures are logged and shown as a dialog rather than in the status bar.
                await _dialogs.AlertAsync(Strings.Settings_UpdateCheck_Title, Strings.Settings_UpdateCheck_Failed);
            }
            finally
            {
                IsCheckingForUpdates = false;
                // Re-enables the command whether the check succeeded, failed or threw.
                CheckForUpdatesCommand.NotifyCanExecuteChanged();
            }
        }

        private bool CanCheckForUpdates() => !IsCheckingForUpdates;

        /// <summary>
        /// Picks one of four texts. Manual sync hides the countdown. An unknown interval or no
        /// recorded sync shows the "when you return" text. An elapsed interval shows "due now".
        /// Otherwise the remaining time is shown.
        /// </summary>
        private void UpdateSyncCountdown()
        {
            var selected = SyncFrequencyExtensions.FromRawValue(SelectedSyncFrequencyRaw);
            if (selected == SyncFrequency.Manual)
            {
                ShowSyncCountdown = false;
                SyncCountdownText = string.Empty;
                return;
            }

            var interval = selected.GetIntervalSeconds();
            // The last sync is stored as Unix seconds; 0 (or a missing value) means no sync has
            // been recorded yet.
            var lastSyncRaw = _settings.GetValue<double>("last_sync_date", 0);
            if (interval == null || lastSyncRaw <= 0)
            {
                ShowSyncCountdown = true;
                SyncCountdownText = Strings.Settings_Sync_WhenReturn;
                return;
            }

            var nowUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Example: an interval of 900 seconds, a last sync at 1,000,000 and now at 1,000,300
            // gives 900 - 300 = 600 remaining. That becomes a TimeSpan of 10 minutes 0 seconds,
            // passed as 10 and 0 to the format string.
            var remaining = interval.Value - (nowUnix - lastSyncRaw);
            if (remaining <= 0)
            {
                ShowSyncCountdown = true;
                SyncCountdownText = Strings.Settings_Sync_DueNow;
                return;
            }

            ShowSyncCountdown = true;
            var ts = TimeSpan.FromSeconds(remaining);
            SyncCountdownText = Strings.Format("Settings_Sync_Next", ts.Minutes, ts.Seconds);
        }

        [RelayCommand]
        private async Task SendDiagnosticsAsync()
        {
            // This is a second guard because the command has no CanExecute. Cooldown or a disabled
            // service makes the command a no-op.
            if (!CanUploadDiagnostics) return;

            IsUploadingDiagnostics = true;
            ClearError();

            try
            {
                // A false result shows the generic network text plus the failure text. An
                // exception is turned into a message by UserFacingNetworkMessage.ForFailure
                // instead.
                var success = await _logSyncService.SyncAsync(manual: true);
                if (success)
                {
                    SetStatusMessage(Strings.Settings_Diagnostics_Sent, false);
                }
                else
                {
                    SetStatusMessage(
                        UserFacingNetworkMessage.GenericNetwork + " " + Strings.Settings_Diagnostics_Failed,
                        true);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Manual diagnostic log upload failed");
                SetStatusMessage(
                    UserFacingNetworkMessage.ForFailure(ex, Strings.Settings_Diagnostics_Failed),
                    true);
            }
            finally
            {
                IsUploadingDiagnostics = false;
                // Re-reads all diagnostics state from the service, which updates
                // CanUploadDiagnostics and the cooldown text after the upload attempt.
                RefreshDiagnosticsState();
            }
        }

        [RelayCommand(CanExecute = nameof(CanPinToTaskbar))]
        private async Task PinToTaskbarAsync()
        {
            // CanExecute only covers CanPinToTaskbar, so IsPinningToTaskbar is checked here to
            // ignore repeat invocations during a pin request.
            if (!CanPinToTaskbar || IsPinningToTaskbar) return;

            IsPinningToTaskbar = true;
            ClearError();
            try
            {
                var pinned = await TaskbarPin.RequestPinAsync(_settings, _logger);
                // Availability is refreshed before choosing the message. If the pin was not
                // confirmed but pinning is still possible, the request is reported as incomplete.
                // If pinning is no longer offered, no message is shown.
                await RefreshTaskbarPinStatusAsync();
                if (pinned)
                {
                    SetStatusMessage(Strings.Settings_Taskbar_PinSuccess, false);
                }
                else if (CanPinToTaskbar)
                {
                    SetStatusMessage(Strings.Settings_Taskbar_PinIncomplete, true);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Settings pin to taskbar failed");
                SetStatusMessage(Strings.Settings_Taskbar_PinFailed, true);
                // The status is also refreshed after a failure so the button text and enabled
                // state match the real taskbar state.
                await RefreshTaskbarPinStatusAsync();
            }
            finally
            {
                IsPinningToTaskbar = false;
            }
        }

        private async Task RefreshTaskbarPinStatusAsync()
        {
            var availability = await TaskbarPin.GetAvailabilityAsync(_logger);
            // Availability is mapped to display text and a CanPin flag; setting CanPinToTaskbar
            // triggers OnCanPinToTaskbarChanged, which re-evaluates the pin command.
            var presentation = TaskbarPin.GetSettingsPresentation(availability);
            TaskbarPinStatusText = presentation.StatusText;
            TaskbarPinButtonText = presentation.ButtonText;
            CanPinToTaskbar = presentation.CanPin;
        }

        private void SetStatusMessage(string message, bool isError)
        {
            // Errors populate ErrorMessage and explicitly raise HasError so the info bar appears.
            // Successes clear any error and show a transient confirmation instead of using the
            // info bar.
            if (isError)
            {
                StatusInfoBarSeverity = InfoBarSeverity.Error;
                StatusInfoBarTitle = Strings.Common_Error;
                ErrorMessage = message;
                OnPropertyChanged(nameof(HasError));
            }
            else
            {
                ClearError();
                _successFeedback.ShowSuccess(message);
            }
        }

        /// <summary>
        /// Ensures team list and profile are available. Safe to call multiple times; fresh data appears after the first load.
        /// </summary>
        public Task EnsureTeamsLoadedAsync()
        {
            // Every call reruns the full profile load, including a fresh API request; nothing is
            // cached between calls.
            return LoadUserProfileAsync();
        }

        /// <summary>
        /// Local values are applied first so the screen has data offline; API values, when they
        /// arrive, overwrite them. Team list, team count, TeamInfo and AccountInfo are only set
        /// from the API response.
        /// </summary>
        private async Task LoadUserProfileAsync()
        {
            try
            {
                // Load from local DB first (offline-capable)
                var userId = _settings.UserId;
                // With no stored user id, the local lookup is skipped and only the API result is
                // used.
                if (userId != null)
                {
                    var userEntity = await _dbContext.Users.FindAsync(userId.Value);
                    if (userEntity != null)
                    {
                        UserEmail = userEntity.Email;
                        UserName = userEntity.FullName;
                        UserRole = userEntity.Role ?? string.Empty;
                        CurrentTeamId = userEntity.TeamId;
                    }
                }

                // Refresh from API: always force refresh so team switcher has up-to-date data
                var user = await _api.GetUserAsync(include_teams: true);
                if (user != null)
                {
                    UserEmail = user.Email;
                    UserName = user.FullName;
                    UserRole = user.Role ?? string.Empty;
                    CurrentTeamId = user.CurrentTeamId;

                    // A null team list becomes empty, which makes HasMultipleTeams false and the
                    // stored team count 0.
                    Teams = user.Teams ?? new List<TeamResponse>();
                    HasMultipleTeams = Teams.Count > 1;

                    // Обновляем количество команд в настройках
                    await _settings.SetValueAsync("user_team_count", Teams.Count);

                    // If the current team id is not in the returned list, the NoTeam text is shown
                    // instead of a name.
                    var currentTeam = Teams.FirstOrDefault(t => t.Id == CurrentTeamId);
                    CurrentTeamName = currentTeam?.Name ?? Strings.Settings_NoTeam;

                    TeamInfo = $"{CurrentTeamName} ({CurrentTeamId})";
                    AccountInfo = $"{UserName} ({user.Id})";

                    // Passes the fresh user to the logging environment so later log entries carry
                    // the current user and team.
                    _logEnv.SetFromUser(user);
                }
            }
            catch (Exception ex)
            {
                TrySetNetworkError(ex, _logger, Strings.Settings_ProfileLoadFailed, "Error loading user profile");
            }
        }

        [RelayCommand]
        public async Task SwitchTeamAsync(int teamId)
        {
            // A busy view model or a request for the team already active returns without doing
            // anything.
            if (IsBusy || teamId == CurrentTeamId) return;

            SetBusy(true);
            ClearError();

            try
            {
                // These services are resolved from the app container on each switch rather than
                // injected.
                var dataService = App.GetService<PresentationDataService>();
                var mailcoach = App.GetService<MailcoachDomainSyncService>();
                var wipe = App.GetService<TeamLocalDataWipeService>();

                // The sync flag and tracked entities are reset before the server call so no
                // pending local changes from the old team are carried over.
                dataService.ResetSyncFlag();
                dataService.ClearChangeTracker();

                var switchResponse = await _api.SwitchTeamAsync(teamId);

                // The stored API token is only replaced when the response carries a non-empty one;
                // a null response or an empty token keeps the existing token.
                if (!string.IsNullOrEmpty(switchResponse?.ApiToken))
                    _settings.ApiToken = switchResponse.ApiToken;

                // Local team-scoped data is removed only after the server accepted the switch, so
                // a failed switch call leaves local data intact.
                await wipe.WipeTeamScopedDataAsync();

                // Обнуляем ChangeTracker (после wipe — иначе отвязанные сущности могут снова попасть в следующий Save)
                dataService.ClearChangeTracker();
                _dbContext.ChangeTracker.Clear();

                var user = await _api.GetUserAsync(include_teams: true);
                if (user != null)
                {
                    // The cached user row is updated with the new team and name fields, so the
                    // local-first path in LoadUserProfileAsync shows the new team next time.
                    var userEntity = await _dbContext.Users.FindAsync(_settings.UserId);
                    if (userEntity != null)
                    {
                        userEntity.TeamId = user.CurrentTeamId;
                        userEntity.Email = user.Email;
                        userEntity.Name = user.Name;
                        userEntity.FirstName = user.FirstName;
                        userEntity.LastName = user.LastName;
                        userEntity.UpdatedAt = DateTime.UtcNow;
                        await _dbContext.SaveChangesAsync();
                    }

                    CurrentTeamId = user.CurrentTeamId;
                    // A team id of 0 or less is stored as null rather than as a number.
                    _settings.TeamId = user.CurrentTeamId > 0 ? user.CurrentTeamId : null;
                    Teams = user.Teams ?? new List<TeamResponse>();
                    var currentTeam = Teams.FirstOrDefault(t => t.Id == CurrentTeamId);
                    // Unlike the profile load, a missing team name here falls back to the
                    // UnknownTeam text.
                    CurrentTeamName = currentTeam?.Name ?? Strings.Settings_UnknownTeam;
                    TeamInfo = $"{CurrentTeamName} ({CurrentTeamId})";
                    UserEmail = user.Email;
                    UserName = user.FullName;
                    _logEnv.SetFromUser(user);
                }

                // Clears customer selection held from the old team before data is resynced.
                CustomerSelectionState.Clear();

                var syncOk = await dataService.SyncAllDataAsync().ConfigureAwait(false);
                var emailListsOk = await mailcoach.SyncIfEnabledAsync().ConfigureAwait(false);
                // Either sync returning false is reported as one refresh failure; the switch
                // itself is not rolled back.
                if (!syncOk || !emailListsOk)
                {
                    _logger.LogWarning(
                        "Post team-switch data refresh incomplete (contentOk={ContentOk}, emailListsOk={EmailOk})",
                        syncOk,
                        emailListsOk);
                    SetStatusMessage(Strings.Settings_TeamSwitchRefreshFailed, true);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error switching team");
                SetStatusMessage(
                    UserFacingNetworkMessage.ForFailure(ex, $"Failed to switch team: {ex.Message}"),
                    true);
            }
            finally
            {
                SetBusy(false);
            }
        }

        [RelayCommand]
        private async Task LogoutAsync()
        {
            if (IsBusy) return;

            // The sign-out is confirmed through a destructive-styled dialog; cancelling leaves the
            // session and busy state untouched.
            var confirmed = await _dialogs.ConfirmAsync(
                Strings.Settings_SignOut_ConfirmTitle,
                Strings.Settings_SignOut_ConfirmMessage,
                Strings.Settings_SignOut,
                destructive: true);
            if (!confirmed) return;

            SetBusy(true);
            try
            {
                await _sessionSignOut.SignOutAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during logout");
                // Sign-out failures go to the base SetError rather than through SetStatusMessage.
                SetError("Logout error: " + ex.Message);
            }
            finally
            {
                SetBusy(false);
            }
        }

        partial void OnSelectedAppearanceRawChanged(string value)
        {
            // Empty values are ignored. Otherwise the theme is applied immediately, and
            // AppearanceDisplay is raised because it is computed from this property.
            if (string.IsNullOrEmpty(value)) return;
            _themeService.Apply(AppearanceModeExtensions.FromRawValue(value));
            OnPropertyChanged(nameof(AppearanceDisplay));
        }

        partial void OnSelectedLanguageRawChanged(string value)
        {
            if (!_languageReady) return;
            // The save is fire-and-forget; culture is applied at once, but the restart flag tells
            // the user that a full relaunch is still needed.
            _ = _settings.SetValueAsync("app_language", value);
            AppLanguageExtensions.ApplyCulture(value);
            LanguageRestartRequired = true;
            // Raised so bindings re-read the hint after the culture change.
            OnPropertyChanged(nameof(LanguageRestartHint));
        }

        partial void OnSelectedSyncFrequencyRawChanged(string value)
        {
            // Persisted without awaiting. The countdown is recomputed immediately instead of
            // waiting up to a second for the next tick.
            _ = _settings.SetValueAsync("sync_frequency", value);
            UpdateSyncCountdown();
        }

        partial void OnNetworkQualityBannerEnabledChanged(bool value)
        {
            // Both toggles are saved without awaiting and have no other side effect here.
            _ = _settings.SetValueAsync("networkQualityBannerEnabled", value);
        }

        partial void OnAllowPresentationUpdatesOnMeteredChanged(bool value)
        {
            _ = _settings.SetValueAsync("allowPresentationUpdatesOnMetered", value);
        }

        partial void OnCheckForUpdatesAutomaticallyChanged(bool value)
        {
            // This preference goes through a dedicated settings property rather than
            // SetValueAsync.
            _settings.CheckForUpdatesAutomatically = value;
        }

        partial void OnCanPinToTaskbarChanged(bool value)
        {
            // Keeps the pin button's enabled state in step with the latest availability result.
            PinToTaskbarCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Has no backing field; it is recomputed from SelectedAppearanceRaw each time
        /// OnSelectedAppearanceRawChanged raises it.
        /// </summary>
        public string AppearanceDisplay => AppearanceModeExtensions.GetDisplayName(
            AppearanceModeExtensions.FromRawValue(SelectedAppearanceRaw));

        public bool PublicAutoUpdatesAllowed => InstallChannel.AllowsPublicAutoUpdates;

        /// <summary>Shown near language selector. Not a validation string.</summary>
        public string LanguageRestartHint => Strings.Settings_Language_RestartHint;

        public void Dispose()
        {
            // Stopping the timer ends the per-second UpdateSyncCountdown calls once the view model
            // is released.
            _countdownTimer.Stop();
        }
    }
}
