using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services2;

namespace ZaltaNix.Tests.Services;

/// <summary>A new migrated SQLite file and data root per test.</summary>
[Collection(nameof(ZaltaNixPaths))]
public sealed class TeamLocalDataWipeServiceTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private readonly TempDb _db = new();

    public TeamLocalDataWipeServiceTests() => ZaltaNixPaths.Configure(_root, force: true);

    public void Dispose()
    {
        _db.Dispose();
        Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public async Task TeamSwitch_RemovesTheTeamsRowsIndexesAndFiles_AndKeepsUserDeviceAndLogRows()
    {
        await using (var db = _db.NewContext())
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

        await new TeamLocalDataWipeService(_db.Factory, NullLogger<TeamLocalDataWipeService>.Instance).WipeTeamScopedDataAsync();

        await using var check = _db.NewContext();
        int Count(string table) => check.Database.SqlQueryRaw<int>($"SELECT COUNT(*) AS Value FROM {table}").Single();
        foreach (var table in new[] { "Presentations", "presentations_fts", "UserContacts", "user_contacts_fts",
                     "Events", "Attendees", "attendees_fts", "Customers", "customers_fts", "EmailFragments" })
            Assert.Equal(0, Count(table));
        foreach (var table in new[] { "Users", "Teams", "DeviceSessions", "LogEntries" })
            Assert.Equal(1, Count(table));
        Assert.False(File.Exists(file));
    }
}
