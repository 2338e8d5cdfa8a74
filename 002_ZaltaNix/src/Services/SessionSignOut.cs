using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;

namespace ZaltaNix.Services;

/// <summary>
/// Sign-out from Settings or the sidebar, in the order the developer-settings endpoint change uses:
/// the background sync stops first so it cannot call the API mid-teardown, then the server session,
/// token and all local data go (<see cref="IAuthenticationService.LogoutAsync"/>), then the saved
/// Windows Hello sign-in and the data service's session state, and the window returns to login.
/// </summary>
public sealed class SessionSignOut : ISessionSignOut
{
    private readonly DataAutoSyncService _autoSync;
    private readonly IAuthenticationService _auth;
    private readonly WindowsHelloService _windowsHello;
    private readonly PresentationDataService _dataService;
    private readonly ILogger<SessionSignOut> _logger;

    public SessionSignOut(
        DataAutoSyncService autoSync,
        IAuthenticationService auth,
        WindowsHelloService windowsHello,
        PresentationDataService dataService,
        ILogger<SessionSignOut> logger)
    {
        _autoSync = autoSync;
        _auth = auth;
        _windowsHello = windowsHello;
        _dataService = dataService;
        _logger = logger;
    }

    /// <summary>Called from UI commands; the awaits resume there, which ReturnToLogin needs.</summary>
    public async Task SignOutAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Signing out");
        _autoSync.Stop();

        await _auth.LogoutAsync();
        await _windowsHello.ClearCredentialsAsync();

        // The next sign-in downloads fresh data instead of trusting this session's sync.
        _dataService.ResetSyncFlag();
        _dataService.ClearChangeTracker();

        App.ReturnToLogin();
    }
}
