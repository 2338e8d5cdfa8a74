/*
 * Manages the signed-in session. Login stores the token, user and team in settings and saves the
 * user to SQLite. Token validation at startup confirms or rejects the stored session. Logout calls
 * the server, clears the token and wipes local tables, files and caches. Startup code waits on
 * WhenStartupSessionChecked or the StartupSessionCompleted event; validation resolves this on
 * every path, and a successful login or a logout also resolves it through CompleteStartupSession.
 * Offline and non-auth failures keep the session by loading the cached user identity instead of
 * signing out.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using System.IO;

namespace ZaltaNix.Services;

public sealed class AuthenticationService : IAuthenticationService
{
    private readonly IZaltaNixApi _api;
    private readonly ISettingsService _settings;
    private readonly ZaltaNixDbContext _dbContext;
    private readonly ImageCacheService _imageCache;
    private readonly ThumbnailPrefetchService _thumbnailPrefetch;
    private readonly EmailFragmentThumbnailCache _fragmentThumbCache;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<AuthenticationService> _logger;
    private readonly LogEnvironmentContext _logEnv;
    /// <summary>
    /// Not readonly because LogoutAsync swaps in a fresh source. RunContinuationsAsynchronously
    /// keeps awaiting code from running inside the TrySetResult call in CompleteStartupSession.
    /// </summary>
    private TaskCompletionSource<bool> _startupCheck = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public bool IsAuthenticated => _settings.HasApiToken;
    public bool IsStartupSessionConfirmed { get; private set; }
    public Task<bool> WhenStartupSessionChecked => _startupCheck.Task;
    public event EventHandler<bool>? StartupSessionCompleted;
    public int? CurrentUserId => _settings.UserId;

    public AuthenticationService(
        IZaltaNixApi api,
        ISettingsService settings,
        ZaltaNixDbContext dbContext,
        ImageCacheService imageCache,
        ThumbnailPrefetchService thumbnailPrefetch,
        EmailFragmentThumbnailCache fragmentThumbCache,
        IConnectivityService connectivity,
        ILogger<AuthenticationService> logger,
        LogEnvironmentContext logEnv)
    {
        _api = api;
        _settings = settings;
        _dbContext = dbContext;
        _imageCache = imageCache;
        _thumbnailPrefetch = thumbnailPrefetch;
        _fragmentThumbCache = fragmentThumbCache;
        _connectivity = connectivity;
        _logger = logger;
        _logEnv = logEnv;
    }

    /// <summary>
    /// Only the first result sticks on a given source, because TrySetResult ignores later calls.
    /// The property and the event are updated on every call, so a login after a failed check still
    /// raises the event with true.
    /// </summary>
    public void CompleteStartupSession(bool valid)
    {
        IsStartupSessionConfirmed = valid;
        _startupCheck.TrySetResult(valid);
        StartupSessionCompleted?.Invoke(this, valid);
    }

    public async Task<TeamDomainCheckResponse?> CheckTeamDomainAsync(string email)
    {
        _logger.LogInformation("Checking team domain for email: {Email}", email);
        return await _api.CheckTeamDomainAsync(email, "windows-app");
    }

    public async Task<LoginResponse?> LoginAsync(string email, string password)
    {
        _logger.LogInformation(
            "Attempting login for email: {Email}, environment: {Environment}, region: {Region}, endpoint: {Endpoint}",
            email, _settings.Environment, _settings.Region, _settings.ApiEndpoint);

        var request = new LoginRequest { Email = email, Password = password };
        var response = await _api.LoginAsync(request);

        if (response?.ApiToken != null)
        {
            _settings.ApiToken = response.ApiToken;
            _settings.UserId = response.Id;
            // Zero or a negative team id is stored as no team.
            _settings.TeamId = response.CurrentTeamId > 0 ? response.CurrentTeamId : null;

            // The user row is saved before the session is marked confirmed, so anything woken by
            // the startup result finds it already written.
            await SaveUserToDatabase(response);
            _logEnv.SetFromLogin(response);
            CompleteStartupSession(true);
            _logger.LogInformation(
                "Login successful for user ID: {UserId} teamId: {TeamId}", response.Id, response.CurrentTeamId);
        }
        else
        {
            _logger.LogWarning("Login response did not contain an API token");
        }

        return response;
    }

    public async Task LogoutAsync()
    {
        // Completing with false releases anything still waiting on the current source, before it
        // is replaced by an unresolved one for the next sign-in.
        CompleteStartupSession(false);
        _startupCheck = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        IsStartupSessionConfirmed = false;
        _logger.LogInformation("Logging out user ID: {UserId}", _settings.UserId);

        try
        {
            // A failed server logout is only logged; local sign-out continues, so the token and
            // local data are cleared either way.
            await _api.LogoutAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error calling logout API endpoint");
        }

        await _settings.ClearApiTokenAsync();
        await ClearAllLocalDataAsync();
        _logEnv.ClearUserContext();

        _logger.LogInformation("Logout complete");
    }

    public Task ApplyCachedIdentityAsync() =>
        CachedUserIdentity.ApplyAsync(_dbContext, _settings, _logEnv);

    public async Task<bool> ValidateTokenAsync()
    {
        // With no stored token there is nothing to validate, so startup resolves as signed out.
        if (!IsAuthenticated)
        {
            CompleteStartupSession(false);
            return false;
        }

        // Offline, the stored token is kept as is and the identity comes from the cached SQLite
        // user.
        if (!_connectivity.IsConnected)
        {
            _logger.LogDebug(
                "Skip GetUser token check — offline; using cached SQLite user");
            await ApplyCachedIdentityAsync().ConfigureAwait(false);
            CompleteStartupSession(true);
            return true;
        }

        try
        {
            _logger.LogDebug("Validating API token by fetching user");
            var user = await _api.GetUserAsync(true);

            if (user != null)
            {
                await SaveUserToDatabase(user);
                _settings.UserId = user.Id;
                // Settings take the API's team id here, even though SaveUserToDatabase may keep a
                // different stored team in the user row.
                _settings.TeamId = user.CurrentTeamId > 0 ? user.CurrentTeamId : null;

                var currentTeam = user.Teams?.FirstOrDefault(t => t.Id == user.CurrentTeamId);
                _logEnv.SetFromUser(user);
                _logger.LogInformation(
                    "Token validated successfully for user: {Email}, teamId: {TeamId}, team: {TeamName}",
                    user.Email, user.CurrentTeamId, currentTeam?.Name ?? "Unknown");

                CompleteStartupSession(true);
                return true;
            }

            // A null user without an exception is treated as a rejected session.
            CompleteStartupSession(false);
            return false;
        }
        catch (Exception ex) when (NonFatalNetworkException.IsUnauthorized(ex))
        {
            // The filter above is tested before the general catch, so 401 and 403 responses end
            // the session while every other failure keeps it.
            _logger.LogError(ex, "API token rejected (401/403)");
            CompleteStartupSession(false);
            return false;
        }
        catch (Exception ex)
        {
            // Network-type failures are logged as warnings and anything else as errors, but both
            // fall back to the cached identity and report a valid session.
            if (NonFatalNetworkException.Is(ex))
                _logger.LogWarning(ex, "Token check failed without an auth reject; keeping the cached session");
            else
                _logger.LogError(ex, "Token check failed without an auth reject; keeping the stored session");
            await ApplyCachedIdentityAsync().ConfigureAwait(false);
            CompleteStartupSession(true);
            return true;
        }
    }

    /// <summary>
    /// The team id from a login response is taken as sent, including zero, and UpdatedAt is stamped
    /// with the current UTC time.
    /// </summary>
    private async Task SaveUserToDatabase(LoginResponse loginResponse)
    {
        var userEntity = new UserEntity
        {
            Id = loginResponse.Id,
            Email = loginResponse.Email,
            Name = loginResponse.Name,
            FirstName = loginResponse.FirstName,
            LastName = loginResponse.LastName,
            Timezone = loginResponse.Timezone,
            TeamId = loginResponse.CurrentTeamId,
            UpdatedAt = DateTime.UtcNow
        };

        await UpsertUserAsync(userEntity);
    }

    private async Task SaveUserToDatabase(UserResponse userResponse)
    {
        var existing = await _dbContext.Users.FindAsync(userResponse.Id);
        // Keep local team if the API returns 0 or a stale value until /teams sync finishes.
        var teamIdToSave = userResponse.CurrentTeamId;
        // Example: with a stored team of 7, an API team of 0 or 9 both save 7; with no stored row
        // or a null stored team, the API value is saved.
        if (existing?.TeamId is { } oldTeam && oldTeam != teamIdToSave)
        {
            _logger.LogWarning(
                "Token check: API team {NewTeamId} differs from stored team {OldTeamId} — keeping stored team until catalog sync",
                teamIdToSave, oldTeam);
            teamIdToSave = oldTeam;
        }

        var userEntity = UserEntityMapper.FromResponse(userResponse, teamIdToSave);
        await UpsertUserAsync(userEntity);
    }

    /// <summary>
    /// Clear all local data - SQLite tables, files, and cache.
    /// </summary>
    private async Task ClearAllLocalDataAsync()
    {
        try
        {
            // Clear all SQLite tables
            var connection = _dbContext.Database.GetDbConnection();
            // Remembered so the finally block closes the connection only if this method opened it,
            // leaving an already open connection as it was.
            var wasOpen = connection.State == System.Data.ConnectionState.Open;

            if (!wasOpen)
                connection.Open();

            try
            {
                // Get all table names
                using var getTablesCommand = connection.CreateCommand();
                // Excludes SQLite internal tables, tables named with the __EF prefix and the
                // full-text tables, which are cleared separately below.
                getTablesCommand.CommandText = @"SELECT name FROM sqlite_master
WHERE type='table'
AND name NOT LIKE 'sqlite_%'
AND name NOT LIKE '__EF%'
AND name NOT LIKE '%_fts%'
ORDER BY name";

                var tableNames = new List<string>();
                using (var reader = getTablesCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tableNames.Add(reader.GetString(0));
                    }
                }

                // Delete all rows from each table
                foreach (var tableName in tableNames)
                {
                    using var deleteCommand = connection.CreateCommand();
                    // Embedded double quotes are doubled, so each name stays one quoted
                    // identifier.
                    deleteCommand.CommandText = $"DELETE FROM \"{tableName.Replace("\"", "\"\"")}\"";
                    deleteCommand.ExecuteNonQuery();
                }

                // Clear FTS virtual tables
                var ftsTables = new[] { "presentations_fts", "user_contacts_fts", "attendees_fts", "customers_fts" };
                foreach (var ftsTable in ftsTables)
                {
                    try
                    {
                        using var ftsCommand = connection.CreateCommand();
                        // Each FTS table is cleared on its own, so one that is missing does not
                        // stop the others. 'delete-all' takes only the external-content indexes;
                        // attendees_fts and customers_fts hold their own rows.
                        ftsCommand.CommandText = ftsTable is "attendees_fts" or "customers_fts"
                            ? $"DELETE FROM {ftsTable}"
                            : $"INSERT INTO {ftsTable}({ftsTable}) VALUES('delete-all')";
                        ftsCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                        // FTS table might not exist
                    }
                }
            }
            finally
            {
                if (!wasOpen)
                    connection.Close();
            }

            // Rows were deleted with raw SQL, so the change tracker is cleared to drop entities it
            // still holds for them.
            _dbContext.ChangeTracker.Clear();
            // Prefetch is cancelled before the image cache is cleared. Each cache clear has its
            // own catch, so one failure does not skip the other.
            _thumbnailPrefetch.Cancel();
            try
            {
                _imageCache.ClearAllCache();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to clear thumbnail cache on logout");
            }

            try
            {
                _fragmentThumbCache.ClearAll();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to clear email fragment thumb cache on logout");
            }

            _logger.LogInformation("SQLite tables cleared on logout.");
        }
        catch (Exception ex)
        {
            // Reached when any step above throws, which skips the rest of that block; the file and
            // folder steps below still run.
            _logger.LogError(ex, "Error clearing SQLite data on logout");
        }

        // Clear presentation files
        try
        {
            var presentationsFolder = Path.Combine(ZaltaNixPaths.LocalFolder, "presentations");
            if (Directory.Exists(presentationsFolder))
            {
                Directory.Delete(presentationsFolder, recursive: true);
                _logger.LogInformation("Presentation files deleted on logout.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting presentation files on logout");
        }

        // Clear cache folder
        try
        {
            if (Directory.Exists(ZaltaNixPaths.CacheFolder))
            {
                // Only files directly in the cache folder are deleted. Subfolders and their
                // contents stay, and a file that cannot be deleted is skipped.
                foreach (var file in Directory.GetFiles(ZaltaNixPaths.CacheFolder))
                {
                    try { File.Delete(file); } catch { /* ignore */ }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing cache on logout");
        }

        try
        {
            await QuickShareQrRecentSearches.ClearAsync(_settings);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "QR recent search clear on logout failed");
        }
    }

    private async Task UpsertUserAsync(UserEntity user)
    {
        // CancellationToken.None means the save cannot be cancelled through a caller's token once
        // started.
        await UserEntityUpsert.SaveAsync(
            _dbContext,
            user,
            CancellationToken.None);
        _logger.LogInformation("User saved to database: {UserId}", user.Id);
    }
}
