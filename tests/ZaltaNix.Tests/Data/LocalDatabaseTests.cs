using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Data;

/// <summary>
/// Each test migrates a new SQLite file through ZaltaNixDbContext, as the app opens its database.
/// </summary>
public sealed class LocalDatabaseTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    private ZaltaNixDbContext NewContext() => _db.NewContext();

    /// <summary>
    /// EF Core's SqlQueryRaw for a scalar type expects the result column to be named Value, which
    /// is why every query here aliases with AS Value.
    /// </summary>
    private static List<string> Column(ZaltaNixDbContext db, string sql, params object[] parameters)
        => db.Database.SqlQueryRaw<string>(sql, parameters).ToList();

    [Fact]
    public void Migrate_AppliesEveryMigrationOfTheApp_AndTheSchemaHoldsEveryMappedColumnAndTheSearchTables()
    {
        using var db = NewContext();
        // Equal sequences mean that every migration in the assembly was applied, and no others.
        Assert.Equal(db.Database.GetMigrations(), db.Database.GetAppliedMigrations());

        // Every table and column the model maps exists, including those the later migrations add.
        foreach (var entity in db.Model.GetEntityTypes())
        {
            // The null-forgiving operator assumes every entity type maps to a table.
            var table = entity.GetTableName()!;
            var columns = Column(db, $"SELECT name AS Value FROM pragma_table_info('{table}')");
            foreach (var property in entity.GetProperties())
                Assert.Contains(property.GetColumnName(), columns);
        }

        var teamColumns = Column(db, "SELECT name AS Value FROM pragma_table_info('Teams')");
        // The loop above would require this column if the model mapped it, so this checks that an
        // unmapped column is not left on Teams.
        Assert.DoesNotContain("check_for_updates_ios", teamColumns);
        Assert.Contains("is_automatic", Column(db, "SELECT name AS Value FROM pragma_table_info('email_lists')"));

        // SQLite lists FTS virtual tables in sqlite_master with type 'table', so a single query
        // covers both the tables and the triggers.
        var schema = Column(db, "SELECT name AS Value FROM sqlite_master WHERE type IN ('table', 'trigger')");
        // Triggers are listed only for presentations and user contacts. Attendees and customers
        // are refreshed through the rebuild calls later in the test.
        foreach (var name in new[] { "presentations_fts", "user_contacts_fts", "attendees_fts", "customers_fts",
                     "presentations_fts_ai", "presentations_fts_au", "presentations_fts_ad",
                     "user_contacts_fts_ai", "user_contacts_fts_au", "user_contacts_fts_ad" })
            Assert.Contains(name, schema);
    }

    [Fact]
    public async Task FullTextSearch_FollowsPresentationAndContactEdits_AndRebuildsAttendeesAndCustomers()
    {
        await using var db = NewContext();
        db.Presentations.AddRange(
            new PresentationEntity { Id = 1, Name = "Cardiology overview", Description = "Heart basics" },
            new PresentationEntity { Id = 2, Name = "Oncology", Description = "Tumour board" });
        db.UserContacts.Add(new UserContactEntity { Id = 7, Name = "Ann Lee", Email = "ann@acme.test", CompanyName = "Acme Labs" });
        db.Events.Add(new EventEntity { Id = 3, Name = "Congress" });
        db.Attendees.Add(new AttendeeEntity { Id = "a-1", EventId = 3, FirstName = "Bo", Company = "Initech" });
        db.Customers.Add(new CustomerEntity { Id = "c-1", Name = "St. Mary Hospital", Specialty = "Cardiology" });
        // This inactive customer must stay out of the search results after the rebuild.
        db.Customers.Add(new CustomerEntity { Id = "c-2", Name = "Closed Clinic", IsActive = false });
        await db.SaveChangesAsync();

        var search = new SearchService(_db.Factory, NullLogger<SearchService>.Instance);
        var crm = new CrmDataService(new ScriptedServer().Api(), _db.Factory, FakeSettings.Create(new()), NullLogger<CrmDataService>.Instance);
        // A minimum query length of 1 lets the one-letter query "a" reach the index instead of
        // being refused.
        async Task<SearchResults> Search(string query) => await search.SearchAsync(query, minimumQueryLength: 1);
        static IEnumerable<string> Ids(List<SearchResultItem> items) => items.Select(i => i.Id);

        Assert.Equal(["1"], Ids((await Search("cardio")).Presentations));
        Assert.Equal(["2"], Ids((await Search("tumour")).Presentations));
        // The two terms match different columns of contact 7, the company name and the person's
        // name.
        Assert.Equal(["7"], Ids((await Search("acme ann")).Contacts));

        var renamed = await db.Presentations.FindAsync(1);
        renamed!.Name = "Neurology";
        db.UserContacts.Remove(await db.UserContacts.FindAsync(7) ?? throw new InvalidOperationException());
        // One save both renames presentation 1 and deletes contact 7. The searches below see both
        // changes with no rebuild.
        await db.SaveChangesAsync();
        // "cardio" appeared only in the old name, so presentation 1 no longer matches.
        Assert.Empty((await Search("cardio")).Presentations);
        Assert.Equal(["1"], Ids((await Search("neuro")).Presentations));
        Assert.Empty((await Search("ann")).Contacts);

        // Attendees and customers enter the index only through these explicit rebuilds.
        await search.RebuildAttendeeFtsAsync();
        await crm.RebuildCustomerFtsAsync();
        var attendees = (await Search("initech")).Attendees;
        Assert.Equal(["a-1"], Ids(attendees));
        // An attendee's detail joins the event name and the company with " · ".
        Assert.Equal("Congress · Initech", attendees[0].Detail);
        // "cardio" now matches the customer through its Specialty; the renamed presentation no
        // longer matches.
        Assert.Equal(["c-1"], Ids((await Search("cardio")).Customers));
        Assert.Empty((await Search("closed")).Customers);
        // The string keys are stored, not indexed.
        Assert.Empty((await Search("a")).Attendees);
    }

    [Fact]
    public async Task UserUpsert_InsertsThenCopiesChanges_AndKeepsTheCurrentUserFlag()
    {
        // Each save uses its own context, so the second save has to find the row in the database
        // rather than in a tracked instance.
        await using (var db = NewContext())
            await UserEntityUpsert.SaveAsync(db, new UserEntity { Id = 5, TeamId = 1, Email = "a@x.test", IsCurrentUser = true });

        await using (var db = NewContext())
            await UserEntityUpsert.SaveAsync(db, new UserEntity { Id = 5, TeamId = 2, Email = "b@x.test", PhotoUrl = "p.png" });

        await using (var db = NewContext())
        {
            var user = await db.Users.SingleAsync();
            // The incoming changes are copied, but IsCurrentUser stays true even though the second
            // instance left it false.
            Assert.Equal((2, "b@x.test", "p.png", true), (user.TeamId, user.Email, user.PhotoUrl, user.IsCurrentUser));

            // A user tracked but not yet saved is replaced by the incoming instance.
            db.Users.Add(new UserEntity { Id = 6, Email = "old@x.test" });
            await UserEntityUpsert.SaveAsync(db, new UserEntity { Id = 6, Email = "new@x.test" });
        }

        await using (var db = NewContext())
            Assert.Equal("new@x.test", (await db.Users.FindAsync(6))!.Email);
    }

    [Fact]
    public async Task Junctions_HoldOnePairEach_WithoutNeedingTheRows_WhileFilesAndAttendeesGoWithTheirParent()
    {
        await using (var db = NewContext())
        {
            // Folder sync stores pairs for presentations that may not be stored yet.
            db.FolderPresentations.Add(new FolderPresentationCrossRef { FolderId = 1, PresentationId = 99 });
            // The file and the attendee are saved through their parents' collections.
            db.Presentations.Add(new PresentationEntity { Id = 10, Name = "Deck", Files = [new PresentationFileEntity { Id = 1, PresentationCode = "d", Path = "a.pdf", Url = "u" }] });
            db.Events.Add(new EventEntity { Id = 3, Name = "Congress", Attendees = [new AttendeeEntity { Id = "a-1" }] });
            // The pair for presentation 99 is saved although that presentation does not exist, so
            // the junction enforces no key to presentations.
            await db.SaveChangesAsync();
        }

        await using (var db = NewContext())
        {
            db.FolderPresentations.Add(new FolderPresentationCrossRef { FolderId = 1, PresentationId = 99 });
            // Adding the same folder and presentation pair a second time breaks uniqueness, and
            // the save throws.
            await Assert.ThrowsAsync<DbUpdateException>(() => db.SaveChangesAsync());
        }

        await using (var db = NewContext())
        {
            // ExecuteDeleteAsync sends a SQL DELETE that bypasses the change tracker. The files
            // and attendees therefore disappear through the database's own cascade.
            await db.Presentations.Where(p => p.Id == 10).ExecuteDeleteAsync();
            await db.Events.Where(e => e.Id == 3).ExecuteDeleteAsync();
            Assert.Empty(db.PresentationFiles);
            Assert.Empty(db.Attendees);
            // The junction pair survives, because it is not tied to any stored presentation.
            Assert.Single(db.FolderPresentations);
        }
    }

    [Fact]
    public async Task TeamCapabilities_ReadTheSignedInUsersRoleAndTeamFlags()
    {
        await using (var db = NewContext())
        {
            db.Teams.Add(new TeamEntity { Id = 1, Name = "T", MembersCanCreateContacts = false, AdminsCanCreateContacts = true, CrmProviderName = "Salesforce" });
            // The greeting type is only whitespace, which the service turns into null.
            db.Users.Add(new UserEntity { Id = 5, TeamId = 1, CurrentTeamRole = "Team Member", DefaultGreetingType = " " });
            await db.SaveChangesAsync();
        }

        // UserId 5 selects the seeded user, whose team supplies the flags.
        var service = new TeamCapabilitiesService(_db.Factory, FakeSettings.Create(new() { ["UserId"] = 5 }), NullLogger<TeamCapabilitiesService>.Instance);
        var caps = await service.GetAsync();

        // A team member follows members_can_create_contacts, not the admins' flag.
        Assert.True(caps.IsTeamMember);
        Assert.False(caps.CanCreateContacts);
        Assert.Equal("Salesforce", caps.CrmDisplayName);
        Assert.Null(caps.DefaultGreetingType);
        // An unknown user id returns the shared Defaults instance itself; Same checks reference
        // identity.
        Assert.Same(TeamCapabilities.Defaults,
            await new TeamCapabilitiesService(_db.Factory, FakeSettings.Create(new() { ["UserId"] = 8 }), NullLogger<TeamCapabilitiesService>.Instance).GetAsync());
    }
}
