using System.Reflection;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Data;

/// <summary>
/// Each test migrates a new SQLite file through ZaltaNixDbContext, as the app opens its database.
/// </summary>
public sealed class LocalDatabaseTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"zaltanix-{Guid.NewGuid():N}.db");
    private readonly DbContextOptions<ZaltaNixDbContext> _options;

    public LocalDatabaseTests()
    {
        _options = new DbContextOptionsBuilder<ZaltaNixDbContext>().UseSqlite($"Data Source={_path}").Options;
        using var db = NewContext();
        db.Database.Migrate();
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        File.Delete(_path);
    }

    private ZaltaNixDbContext NewContext() => new(_options);

    private static List<string> Column(ZaltaNixDbContext db, string sql, params object[] parameters)
        => db.Database.SqlQueryRaw<string>(sql, parameters).ToList();

    [Fact]
    public void Migrate_AppliesAllFifteenMigrations_AndTheSchemaHoldsEveryMappedColumnAndTheSearchTables()
    {
        using var db = NewContext();
        Assert.Equal(15, db.Database.GetAppliedMigrations().Count());
        Assert.Empty(db.Database.GetPendingMigrations());

        // Every table and column the model maps exists, including those the later migrations add.
        foreach (var entity in db.Model.GetEntityTypes())
        {
            var table = entity.GetTableName()!;
            var columns = Column(db, $"SELECT name AS Value FROM pragma_table_info('{table}')");
            foreach (var property in entity.GetProperties())
                Assert.Contains(property.GetColumnName(), columns);
        }

        var teamColumns = Column(db, "SELECT name AS Value FROM pragma_table_info('Teams')");
        Assert.DoesNotContain("check_for_updates_ios", teamColumns);
        Assert.Contains("is_automatic", Column(db, "SELECT name AS Value FROM pragma_table_info('email_lists')"));

        var schema = Column(db, "SELECT name AS Value FROM sqlite_master WHERE type IN ('table', 'trigger')");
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
        db.Customers.Add(new CustomerEntity { Id = "c-2", Name = "Closed Clinic", IsActive = false });
        await db.SaveChangesAsync();

        // The services' statement: ids of the rows matching a prefix query.
        List<string> Match(string table, string idColumn, string query) => Column(db,
            $"SELECT CAST({idColumn} AS TEXT) AS Value FROM {table} WHERE {table} MATCH @q", new SqliteParameter("@q", query));

        Assert.Equal(["1"], Match("presentations_fts", "rowid", "\"cardio\"*"));
        Assert.Equal(["2"], Match("presentations_fts", "rowid", "\"tumour\"*"));
        Assert.Equal(["7"], Match("user_contacts_fts", "rowid", "\"acme\"* \"ann\"*"));

        var renamed = await db.Presentations.FindAsync(1);
        renamed!.Name = "Neurology";
        db.UserContacts.Remove(await db.UserContacts.FindAsync(7) ?? throw new InvalidOperationException());
        await db.SaveChangesAsync();
        Assert.Empty(Match("presentations_fts", "rowid", "\"cardio\"*"));
        Assert.Equal(["1"], Match("presentations_fts", "rowid", "\"neuro\"*"));
        Assert.Empty(Match("user_contacts_fts", "rowid", "\"ann\"*"));

        // The rebuild and refill commands SearchService and CrmDataService run.
        await db.Database.ExecuteSqlRawAsync("INSERT INTO presentations_fts(presentations_fts) VALUES('rebuild')");
        await db.Database.ExecuteSqlRawAsync("INSERT INTO user_contacts_fts(user_contacts_fts) VALUES('rebuild')");
        await db.Database.ExecuteSqlRawAsync(
            "INSERT INTO attendees_fts(attendee_id, name, first_name, last_name, email, company, title, degree, designation, specialty, note) " +
            "SELECT Id, COALESCE(Name,''), COALESCE(FirstName,''), COALESCE(LastName,''), COALESCE(Email,''), COALESCE(Company,''), " +
            "COALESCE(Title,''), COALESCE(Degree,''), COALESCE(Designation,''), COALESCE(Specialty,''), COALESCE(Note,'') FROM Attendees");
        await db.Database.ExecuteSqlRawAsync(
            "INSERT INTO customers_fts(customer_id, name, specialty, designation, related_object_name) " +
            "SELECT Id, COALESCE(Name,''), COALESCE(Specialty,''), COALESCE(Designation,''), COALESCE(RelatedObjectName,'') " +
            "FROM Customers WHERE IsActive = 1");
        Assert.Equal(["1"], Match("presentations_fts", "rowid", "\"neuro\"*"));
        Assert.Equal(["a-1"], Match("attendees_fts", "attendee_id", "\"initech\"*"));
        Assert.Equal(["c-1"], Match("customers_fts", "customer_id", "\"cardio\"*"));
        Assert.Empty(Match("customers_fts", "customer_id", "\"closed\"*"));
        // The string keys are stored, not indexed.
        Assert.Empty(Match("attendees_fts", "attendee_id", "\"a\"*"));
    }

    [Fact]
    public async Task UserUpsert_InsertsThenCopiesChanges_AndKeepsTheCurrentUserFlag()
    {
        await using (var db = NewContext())
            await UserEntityUpsert.SaveAsync(db, new UserEntity { Id = 5, TeamId = 1, Email = "a@x.test", IsCurrentUser = true });

        await using (var db = NewContext())
            await UserEntityUpsert.SaveAsync(db, new UserEntity { Id = 5, TeamId = 2, Email = "b@x.test", PhotoUrl = "p.png" });

        await using (var db = NewContext())
        {
            var user = await db.Users.SingleAsync();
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
            // Label and folder sync store pairs for presentations that may not be stored yet.
            db.FolderPresentations.Add(new FolderPresentationCrossRef { FolderId = 1, PresentationId = 99 });
            db.PresentationLabels.Add(new PresentationLabelCrossRef { PresentationId = 99, LabelId = 4 });
            db.Presentations.Add(new PresentationEntity { Id = 10, Name = "Deck", Files = [new PresentationFileEntity { Id = 1, PresentationCode = "d", Path = "a.pdf", Url = "u" }] });
            db.Events.Add(new EventEntity { Id = 3, Name = "Congress", Attendees = [new AttendeeEntity { Id = "a-1" }] });
            await db.SaveChangesAsync();
        }

        await using (var db = NewContext())
        {
            db.FolderPresentations.Add(new FolderPresentationCrossRef { FolderId = 1, PresentationId = 99 });
            await Assert.ThrowsAsync<DbUpdateException>(() => db.SaveChangesAsync());
        }

        await using (var db = NewContext())
        {
            await db.Presentations.Where(p => p.Id == 10).ExecuteDeleteAsync();
            await db.Events.Where(e => e.Id == 3).ExecuteDeleteAsync();
            Assert.Empty(db.PresentationFiles);
            Assert.Empty(db.Attendees);
            Assert.Single(db.FolderPresentations);
        }
    }

    [Fact]
    public async Task TeamCapabilities_ReadTheSignedInUsersRoleAndTeamFlags()
    {
        await using (var db = NewContext())
        {
            db.Teams.Add(new TeamEntity { Id = 1, Name = "T", MembersCanCreateContacts = false, AdminsCanCreateContacts = true, CrmProviderName = "Salesforce" });
            db.Users.Add(new UserEntity { Id = 5, TeamId = 1, CurrentTeamRole = "Team Member", DefaultGreetingType = " " });
            await db.SaveChangesAsync();
        }

        var service = new TeamCapabilitiesService(new Factory(_options), SettingsWithUser(5), NullLogger<TeamCapabilitiesService>.Instance);
        var caps = await service.GetAsync();

        // A team member follows members_can_create_contacts, not the admins' flag.
        Assert.True(caps.IsTeamMember);
        Assert.False(caps.CanCreateContacts);
        Assert.Equal("Salesforce", caps.CrmDisplayName);
        Assert.Null(caps.DefaultGreetingType);
        Assert.Same(TeamCapabilities.Defaults,
            await new TeamCapabilitiesService(new Factory(_options), SettingsWithUser(8), NullLogger<TeamCapabilitiesService>.Instance).GetAsync());
    }

    private sealed class Factory(DbContextOptions<ZaltaNixDbContext> options) : IDbContextFactory<ZaltaNixDbContext>
    {
        public ZaltaNixDbContext CreateDbContext() => new(options);
    }

    private static ISettingsService SettingsWithUser(int userId)
    {
        var settings = DispatchProxy.Create<ISettingsService, SettingsProxy>();
        ((SettingsProxy)(object)settings).UserId = userId;
        return settings;
    }

    /// <summary>Answers UserId; every other member returns its default.</summary>
    public class SettingsProxy : DispatchProxy
    {
        public int? UserId;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
            => method!.Name == "get_UserId" ? UserId
                : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
