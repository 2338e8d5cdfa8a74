using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Tests.Services2;

/// <summary>A full contact reload run with the full-text triggers off, on a migrated SQLite file.</summary>
public sealed class UserContactFtsBulkTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    private static List<string> Query(ZaltaNixDbContext db, string sql, params object[] parameters)
        => db.Database.SqlQueryRaw<string>(sql, parameters).ToList();

    private static List<string> Match(ZaltaNixDbContext db, string word) => Query(db,
        "SELECT CAST(rowid AS TEXT) AS Value FROM user_contacts_fts WHERE user_contacts_fts MATCH @q ORDER BY rowid",
        new SqliteParameter("@q", $"\"{word}\"*"));

    private static List<string> Triggers(ZaltaNixDbContext db) =>
        Query(db, "SELECT name AS Value FROM sqlite_master WHERE type = 'trigger' AND name LIKE 'user_contacts_fts_%' ORDER BY name");

    [Fact]
    public async Task Reload_ReplacesEveryContact_AndSearchFindsTheNewRowsOnly_WithTriggersBack()
    {
        await using var db = _db.NewContext();
        db.UserContacts.Add(new UserContactEntity { Id = 1, Name = "Old Ann", Email = "ann@old.test" });
        await db.SaveChangesAsync();

        var count = await UserContactFtsBulk.RunWithoutTriggersAsync(db, async () =>
        {
            Assert.Empty(Triggers(db));
            await db.Database.ExecuteSqlRawAsync("DELETE FROM UserContacts");
            // The reload writes through other contexts, as the batch download does.
            await using var writer = _db.NewContext();
            writer.UserContacts.AddRange(
                new UserContactEntity { Id = 2, Name = "Bo Lee", Email = "bo@new.test" },
                new UserContactEntity { Id = 3, Name = "Cy Ann", Email = "cy@new.test", CompanyName = "Acme" });
            return await writer.SaveChangesAsync();
        });

        Assert.Equal(2, count);
        Assert.Equal(["user_contacts_fts_ad", "user_contacts_fts_ai", "user_contacts_fts_au"], Triggers(db));
        Assert.Equal(["3"], Match(db, "ann"));
        Assert.Equal(["3"], Match(db, "acme"));
        Assert.Empty(Match(db, "old"));

        // Later single edits are indexed by the restored triggers again.
        db.UserContacts.Add(new UserContactEntity { Id = 4, Name = "Di Ann", Email = "di@new.test" });
        await db.SaveChangesAsync();
        Assert.Equal(["3", "4"], Match(db, "ann"));
    }

    [Fact]
    public async Task FailedReload_StillPutsTheTriggersBack_AndSearchMatchesWhatIsLeft()
    {
        await using var db = _db.NewContext();
        db.UserContacts.Add(new UserContactEntity { Id = 1, Name = "Old Ann", Email = "ann@old.test" });
        await db.SaveChangesAsync();

        await Assert.ThrowsAsync<HttpRequestException>(() => UserContactFtsBulk.RunWithoutTriggersAsync<int>(db, async () =>
        {
            await db.Database.ExecuteSqlRawAsync("DELETE FROM UserContacts");
            throw new HttpRequestException("offline");
        }));

        Assert.Equal(3, Triggers(db).Count);
        Assert.Empty(Match(db, "ann"));
    }
}
