using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

/// <summary>A new migrated SQLite file per test, as the app opens its database.</summary>
[Collection(nameof(ZaltaNixPaths))]
public sealed class TeamLocalDataWipeServiceTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private readonly DbContextOptions<ZaltaNixDbContext> _options;

    public TeamLocalDataWipeServiceTests()
    {
        ZaltaNixPaths.Configure(_root, force: true);
        _options = new DbContextOptionsBuilder<ZaltaNixDbContext>().UseSqlite($"Data Source={Path.Combine(_root, "t.db")}").Options;
        using var db = new ZaltaNixDbContext(_options);
        db.Database.Migrate();
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public async Task TeamSwitch_RemovesTheTeamsRowsIndexesAndFiles_AndKeepsUserDeviceAndLogRows()
    {
        await using (var db = new ZaltaNixDbContext(_options))
        {
            db.Presentations.Add(new PresentationEntity { Id = 1, Name = "Cardiology", TeamId = 2 });
            db.UserContacts.Add(new UserContactEntity { Id = 7, Name = "Ann Lee", Email = "ann@acme.test", TeamId = 2 });
            db.Events.Add(new EventEntity { Id = 4, Name = "Congress", TeamId = 2 });
            db.Attendees.Add(new AttendeeEntity { Id = "a-1", EventId = 4, FirstName = "Bo", TeamId = 2 });
            db.Customers.Add(new CustomerEntity { Id = "c-1", Name = "St. Mary" });
            db.EmailFragments.Add(new EmailFragmentEntity { Id = 8, TeamId = 2, Name = "Footer" });
            db.Users.Add(new UserEntity { Id = 5, TeamId = 2 });
            db.Teams.Add(new TeamEntity { Id = 2, Name = "Old team" });
            db.DeviceSessions.Add(new DeviceSessionEntity());
            db.LogEntries.Add(new LogEntryEntity { TeamId = 2 });
            await db.SaveChangesAsync();
            await db.Database.ExecuteSqlRawAsync("INSERT INTO attendees_fts(attendee_id, name) VALUES ('a-1', 'Bo')");
            await db.Database.ExecuteSqlRawAsync("INSERT INTO customers_fts(customer_id, name) VALUES ('c-1', 'St. Mary')");
        }
        var file = Path.Combine(_root, "presentations", "p_1", "index.html");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "<html/>");

        await new TeamLocalDataWipeService(new Factory(_options), NullLogger<TeamLocalDataWipeService>.Instance).WipeTeamScopedDataAsync();

        await using var check = new ZaltaNixDbContext(_options);
        int Count(string table) => check.Database.SqlQueryRaw<int>($"SELECT COUNT(*) AS Value FROM {table}").Single();
        foreach (var table in new[] { "Presentations", "presentations_fts", "UserContacts", "user_contacts_fts",
                     "Events", "Attendees", "attendees_fts", "Customers", "customers_fts", "EmailFragments" })
            Assert.Equal(0, Count(table));
        foreach (var table in new[] { "Users", "Teams", "DeviceSessions", "LogEntries" })
            Assert.Equal(1, Count(table));
        Assert.False(File.Exists(file));
    }

    private sealed class Factory(DbContextOptions<ZaltaNixDbContext> options) : IDbContextFactory<ZaltaNixDbContext>
    {
        public ZaltaNixDbContext CreateDbContext() => new(options);
    }
}
