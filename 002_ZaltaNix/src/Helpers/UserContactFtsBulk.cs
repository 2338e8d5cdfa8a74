using Microsoft.EntityFrameworkCore;
using ZaltaNix.Data;

namespace ZaltaNix.Helpers;

/// <summary>
/// Bulk contact writes without the per-row user_contacts_fts triggers: the triggers are dropped
/// for the work and put back afterwards (the statements of the FullSchema migration), and the
/// index is then rebuilt from the UserContacts table, so search is right even when the work fails.
/// </summary>
public static class UserContactFtsBulk
{
    private static readonly string[] DropTriggers =
    [
        "DROP TRIGGER IF EXISTS user_contacts_fts_ai;",
        "DROP TRIGGER IF EXISTS user_contacts_fts_ad;",
        "DROP TRIGGER IF EXISTS user_contacts_fts_au;",
    ];

    private static readonly string[] CreateTriggers =
    [
        "CREATE TRIGGER user_contacts_fts_ai AFTER INSERT ON UserContacts BEGIN INSERT INTO user_contacts_fts(rowid, Name, Email, company) VALUES (new.Id, new.Name, new.Email, new.company); END;",
        "CREATE TRIGGER user_contacts_fts_ad AFTER DELETE ON UserContacts BEGIN INSERT INTO user_contacts_fts(user_contacts_fts, rowid, Name, Email, company) VALUES ('delete', old.Id, old.Name, old.Email, old.company); END;",
        "CREATE TRIGGER user_contacts_fts_au AFTER UPDATE OF Name, Email, company ON UserContacts BEGIN INSERT INTO user_contacts_fts(user_contacts_fts, rowid, Name, Email, company) VALUES ('delete', old.Id, old.Name, old.Email, old.company); INSERT INTO user_contacts_fts(rowid, Name, Email, company) VALUES (new.Id, new.Name, new.Email, new.company); END;",
    ];

    private const string Rebuild = "INSERT INTO user_contacts_fts(user_contacts_fts) VALUES('rebuild');";

    public static async Task<T> RunWithoutTriggersAsync<T>(ZaltaNixDbContext db, Func<Task<T>> work)
    {
        foreach (var sql in DropTriggers)
            await db.Database.ExecuteSqlRawAsync(sql);
        try
        {
            return await work();
        }
        finally
        {
            // Not cancellable: the triggers must come back whatever happened to the work.
            foreach (var sql in CreateTriggers)
                await db.Database.ExecuteSqlRawAsync(sql);
            await db.Database.ExecuteSqlRawAsync(Rebuild);
        }
    }
}
