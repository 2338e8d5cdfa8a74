/*
 * Checks that the team wipe clears team-scoped tables, the full-text search indexes and
 * presentation files on disk, while user, team, device session and log rows remain. Each test gets
 * a fresh database and data root; the class joins the ZaltaNixPaths collection so it does not run
 * alongside other tests that repoint the shared paths with force: true.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

/// <summary>A new migrated SQLite file and data root per test.</summary>
[Collection(nameof(ZaltaNixPaths))]
public sealed class TeamLocalDataWipeServiceTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private readonly TempDb _db = new();

    /// <summary>
    /// Points the app's data root at this test's temporary folder, where the presentation file
    /// below is written.
    /// </summary>
    public TeamLocalDataWipeServiceTests() => ZaltaNixPaths.Configure(_root, force: true);

    public void Dispose()
    {
        // TempDb removes its own file, which lives directly in the system temp folder rather than
        // under _root.
        _db.Dispose();
        Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public async Task TeamSwitch_RemovesTheTeamsRowsIndexesAndFiles_AndKeepsUserDeviceAndLogRows()
    {
        await using (var db = _db.NewContext())
        {
            db.Presentations.Add(new PresentationEntity { Id = 1, Name = "Acme deck", TeamId = 2 });
            db.UserContacts.Add(new UserContactEntity { Id = 7, Name = "Ann Lee", CompanyName = "Acme", TeamId = 2 });
            db.Events.Add(new EventEntity { Id = 4, Name = "Congress", TeamId = 2 });
            db.Attendees.Add(new AttendeeEntity { Id = "a-1", EventId = 4, Company = "Acme", TeamId = 2 });
            db.Customers.Add(new CustomerEntity { Id = "c-1", Name = "Acme Clinic" });
            db.EmailFragments.Add(new EmailFragmentEntity { Id = 8, TeamId = 2, Name = "Footer" });
            db.Users.Add(new UserEntity { Id = 5, TeamId = 2 });
            db.Teams.Add(new TeamEntity { Id = 2, Name = "Old team" });
            db.DeviceSessions.Add(new DeviceSessionEntity());
            db.LogEntries.Add(new LogEntryEntity { TeamId = 2 });
            await db.SaveChangesAsync();
        }
        var search = new SearchService(_db.Factory, NullLogger<SearchService>.Instance);
        // Both indexes are rebuilt from the seeded rows, so the (1, 1, 1, 1) check below shows the
        // search finds a presentation, contact, attendee and customer before the wipe.
        await search.RebuildAttendeeFtsAsync();
        // The CRM service is built only to rebuild the customer index; its scripted server has no
        // replies.
        await new CrmDataService(new ScriptedServer().Api(), _db.Factory, FakeSettings.Create(new()), NullLogger<CrmDataService>.Instance).RebuildCustomerFtsAsync();
        async Task<(int, int, int, int)> Found()
        {
            var found = await search.SearchAsync("acme");
            return (found.PresentationTotal, found.ContactTotal, found.AttendeeTotal, found.CustomerTotal);
        }
        Assert.Equal((1, 1, 1, 1), await Found());
        // A file under the presentations folder of the data root, which the wipe has to remove
        // along with the rows.
        var file = Path.Combine(_root, "presentations", "p_1", "index.html");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "<html/>");

        await new TeamLocalDataWipeService(_db.Factory, NullLogger<TeamLocalDataWipeService>.Instance).WipeTeamScopedDataAsync();

        Assert.Equal((0, 0, 0, 0), await Found());
        await using var check = _db.NewContext();
        // Customers are seeded without a TeamId yet are wiped as well.
        Assert.Equal((0, 0, 0, 0, 0, 0), (check.Presentations.Count(), check.UserContacts.Count(), check.Events.Count(),
            check.Attendees.Count(), check.Customers.Count(), check.EmailFragments.Count()));
        // Each kept table still holds its one seeded row, even the log entry tagged with team 2.
        Assert.Equal((1, 1, 1, 1), (check.Users.Count(), check.Teams.Count(), check.DeviceSessions.Count(), check.LogEntries.Count()));
        Assert.False(File.Exists(file));
    }
}
