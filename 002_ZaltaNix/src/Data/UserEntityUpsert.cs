/*
 * Saves a user by key: if a row is already stored, the listed properties are overwritten on the
 * tracked instance; otherwise the incoming user is added as new. A single SaveChangesAsync call
 * then commits the result, and CopyMutable holds the field list used for updates.
 */
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Data;

/// <summary>
/// Upsert helper for <see cref="UserEntity"/>.
/// Copies mutable properties onto the tracked entity instead of attaching the incoming
/// entity and its navigation graph.
/// </summary>
public static class UserEntityUpsert
{
    /// <summary>
    /// Update an existing user, or insert a new one.
    /// </summary>
    public static async Task SaveAsync(ZaltaNixDbContext db, UserEntity user, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(user);

        // FindAsync returns an instance the context already tracks before querying the database,
        // so a match may exist only in memory, such as one added earlier in this context but not
        // yet saved.
        var existing = await db.Users.FindAsync([user.Id], ct);
        if (existing is not null)
        {
            // AsNoTracking with AnyAsync bypasses the change tracker and asks the database alone
            // whether a row with this key is stored.
            var isAttached = await db.Users.AsNoTracking().AnyAsync(u => u.Id == user.Id, ct);
            if (!isAttached)
            {
                // Detaching drops the tracked instance and its pending changes, so the incoming
                // user can be tracked under the same key without a conflict.
                db.Entry(existing).State = EntityState.Detached;
                db.Users.Add(user);
            }
            else
            {
                CopyMutable(existing, user);
            }
        }
        else
        {
            db.Users.Add(user);
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Copies scalar/FK properties from a source entity onto a tracked target, skipping
    /// navigation properties.
    /// </summary>
    internal static void CopyMutable(UserEntity target, UserEntity source)
    {
        target.Email = source.Email;
        target.Name = source.Name;
        target.FirstName = source.FirstName;
        target.LastName = source.LastName;
        target.Role = source.Role;
        target.Phone = source.Phone;
        target.Timezone = source.Timezone;
        target.Locale = source.Locale;
        target.Title = source.Title;
        target.Region = source.Region;
        target.District = source.District;
        target.Territory = source.Territory;
        target.CrmProvider = source.CrmProvider;
        target.TeamId = source.TeamId;
        target.PhotoUrl = source.PhotoUrl;
        target.UpdatedAt = source.UpdatedAt;
        target.Country = source.Country;
        target.Hmac = source.Hmac;
        target.AskForReview = source.AskForReview;
        target.ScannerEnabled = source.ScannerEnabled;
        target.CalendarUrl = source.CalendarUrl;
        target.SalesforceProfileId = source.SalesforceProfileId;
        target.SalesforceProfileName = source.SalesforceProfileName;
        target.DefaultGreetingType = source.DefaultGreetingType;
        target.CurrentTeamRole = source.CurrentTeamRole;
        target.IsEmployee = source.IsEmployee;
        target.IsSuperAdmin = source.IsSuperAdmin;
        target.IsDebugMode = source.IsDebugMode;
        target.MaxRecordsFromCrm = source.MaxRecordsFromCrm;
        target.CanUseHaystack = source.CanUseHaystack;
        // IsCurrentUser is only ever raised here, never cleared: a source with false leaves the
        // target's value unchanged.
        if (source.IsCurrentUser)
            target.IsCurrentUser = true;
    }
}
