using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers.Logging;

/// <summary>
/// Establece el snapshot de usuario en <see cref="LogEnvironmentContext"/> a partir de modelos API.
/// </summary>
public static class LogEnvironmentUserExtensions
{
    /// <summary>Tras login exitoso (<see cref="LoginResponse"/>).</summary>
    public static void SetFromLogin(this LogEnvironmentContext env, LoginResponse user)
    {
        // Login responses carry no full name, so only name, first and last name feed the display
        // name.
        var displayName = LogEnvironmentContext.ResolveDisplayName(
            user.Name,
            user.FirstName,
            user.LastName,
            fullName: null);

        // Team name is passed as null because the login response has no team list to look it up
        // in.
        env.SetUserSnapshot(
            user.Id,
            user.CurrentTeamId,
            user.Email,
            displayName,
            teamName: null);
    }

    /// <summary>Cuenta o actualización de perfil (<see cref="UserResponse"/>).</summary>
    public static void SetFromUser(this LogEnvironmentContext env, UserResponse user)
    {
        // The current team is matched by id in the user's team list; a null list or no match
        // leaves the team name null.
        var team = user.Teams?.FirstOrDefault(t => t.Id == user.CurrentTeamId);

        var displayName = LogEnvironmentContext.ResolveDisplayName(
            user.Name,
            user.FirstName,
            user.LastName,
            user.FullName);

        env.SetUserSnapshot(
            user.Id,
            user.CurrentTeamId,
            user.Email,
            displayName,
            team?.Name);
    }
}
