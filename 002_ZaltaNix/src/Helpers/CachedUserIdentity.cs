/*
 * Finds the logged-in user row and copies its ids into settings and the log context. It looks
 * first by the settings user id, then by the IsCurrentUser flag. When neither finds a row, the
 * cached settings ids seed the log context only if it has no user yet. Otherwise it looks up the
 * team name and records a full user snapshot.
 */
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers.Logging;

namespace ZaltaNix.Helpers;

public static class CachedUserIdentity
{
    public static async Task ApplyAsync(
        ZaltaNixDbContext db,
        ISettingsService settings,
        LogEnvironmentContext env,
        CancellationToken cancellationToken = default)
    {
        var userId = settings.UserId;
        var user = userId is { } id
            ? await db.Users.AsNoTracking()
                .FirstOrDefaultAsync(u => u.Id == id, cancellationToken)
                .ConfigureAwait(false)
            : null;

        // Also covers a settings id that is present but matches no row.
        user ??= await db.Users.AsNoTracking()
            .FirstOrDefaultAsync(u => u.IsCurrentUser, cancellationToken)
            .ConfigureAwait(false);

        if (user is null)
        {
            // DB has no logged-in row (fresh install, logout, or reseed before
            // sync): fall back to the cached settings ids for the log context.
            if (env.UserId is null && settings.UserId is { } cachedId)
                env.SetUserContext(cachedId, settings.TeamId);
            return;
        }

        // The team id is written only when it is positive, so a zero team does not overwrite a
        // cached one.
        settings.UserId = user.Id;
        if (user.TeamId > 0)
            settings.TeamId = user.TeamId;

        string? teamName = null;
        if (user.TeamId > 0)
        {
            var team = await db.Teams.AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == user.TeamId, cancellationToken)
                .ConfigureAwait(false);
            // A missing team or a blank name both become null.
            teamName = string.IsNullOrWhiteSpace(team?.Name) ? null : team!.Name;
        }

        // A user without a team falls back to the settings team id.
        env.SetUserSnapshot(
            user.Id,
            user.TeamId > 0 ? user.TeamId : settings.TeamId,
            user.Email,
            LogEnvironmentContext.ResolveDisplayName(user.Name, user.FirstName, user.LastName),
            teamName);
    }
}
