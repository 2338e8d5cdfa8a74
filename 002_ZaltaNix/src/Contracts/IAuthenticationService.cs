using ZaltaNix.Models.Responses;
using System.Threading.Tasks;

namespace ZaltaNix.Contracts;

public interface IAuthenticationService
{
    bool IsAuthenticated { get; }
    bool IsStartupSessionConfirmed { get; }

    /// <summary>
    /// Completes when cached session validation finishes (including invalid sessions).
    /// Use when navigation must wait for an authenticated shell, e.g. URL
    /// activation on cold start.
    /// </summary>
    Task<bool> WhenStartupSessionChecked { get; }

    /// <summary>
    /// Sets the startup session result; valid is false when the cached session failed validation.
    /// </summary>
    void CompleteStartupSession(bool valid);

    /// <summary>
    /// Raised with the same flag passed to CompleteStartupSession.
    /// </summary>
    event EventHandler<bool>? StartupSessionCompleted;
    int? CurrentUserId { get; }
    /// <summary>
    /// Result may be null, so callers must handle a missing domain answer before prompting for a
    /// password.
    /// </summary>
    Task<TeamDomainCheckResponse?> CheckTeamDomainAsync(string email);
    /// <summary>
    /// Null means sign-in did not produce a session.
    /// </summary>
    Task<LoginResponse?> LoginAsync(string email, string password);
    Task LogoutAsync();
    Task ApplyCachedIdentityAsync();
    Task<bool> ValidateTokenAsync();
}
