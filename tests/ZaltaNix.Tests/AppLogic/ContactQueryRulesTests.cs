using System.Text;
using Microsoft.Data.Sqlite;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.AppLogic;

/// <summary>Contact search and eligibility rules, run against a real SQLite where they build SQL.</summary>
public class ContactQueryRulesTests
{
    [Fact]
    public void PrefixQuery_SplitsLikeTheTokenizer_AndMatchesByPrefixInFts5()
    {
        Assert.Equal("\"O\"* \"Brien\"* \"lab\"*", SqliteFts.BuildPrefixQuery("  O'Brien   lab "));
        Assert.Equal(string.Empty, SqliteFts.BuildPrefixQuery("\"*-- ()"));

        using var db = Open();
        Exec(db, "CREATE VIRTUAL TABLE t USING fts5(name)");
        Exec(db, "INSERT INTO t(name) VALUES ('Anne O''Brien, Cardiology Lab'), ('Brian Lab'), ('Annette Obrien')");

        Assert.Equal(["Anne O'Brien, Cardiology Lab"], Match(db, SqliteFts.BuildPrefixQuery("o'bri card")));
        Assert.Equal(2, Match(db, SqliteFts.BuildPrefixQuery("ann")).Count);
        // Quotes and operators typed by the user become plain words, never FTS syntax.
        Assert.Empty(Match(db, SqliteFts.BuildPrefixQuery("lab OR \"zzz")));
    }

    [Fact]
    public void Criteria_EscapeLikeWildcards_EmailAndNpiGoExactOnlyWhenComplete_DeliverabilityUsesApiText()
    {
        using var db = Open();
        var columns = UserContactTextField.All.Select(f => f.SqlColumn)
            .Concat(["GreetingType", "Salutation", "EmailDeliverabilityStatus", "unsubscribed_at", "last_contacted_date"]);
        Exec(db, $"CREATE TABLE UserContacts (Id INTEGER PRIMARY KEY, {string.Join(", ", columns.Select(c => c + " TEXT"))})");
        Exec(db, """
            INSERT INTO UserContacts (Id, company, Email, Npi, EmailDeliverabilityStatus) VALUES
              (1, '100% Pure', 'a@x.com', '1234567890', 'VALID'),
              (2, '1000 Pure', 'ba@x.com', '12345678901', 'invalid'),
              (3, 'Pure_Co', 'A@X.COM', NULL, 'catchall')
            """);

        Assert.Equal([1], Query(db, new UserContactSearchCriteria { CompanyName = "100%" }));
        Assert.Empty(Query(db, new UserContactSearchCriteria { CompanyName = "0_P" }));
        Assert.Equal([1, 3], Query(db, new UserContactSearchCriteria { Email = " a@x.com " }));
        Assert.Equal([1, 2, 3], Query(db, new UserContactSearchCriteria { Email = "x.com" }));
        Assert.Equal([1], Query(db, new UserContactSearchCriteria { Npi = "1234567890" }));
        Assert.Equal([1, 2], Query(db, new UserContactSearchCriteria { Npi = "123456789" }));
        Assert.Equal([1], Query(db, new UserContactSearchCriteria { EmailDeliverability = EmailDeliverabilityKind.Valid }));
        Assert.Equal([3], Query(db, new UserContactSearchCriteria { EmailDeliverability = EmailDeliverabilityKind.Catchall }));

        Assert.False(UserContactLike.IsExactEmail("a@x"));
        Assert.False(UserContactLike.IsExactEmail("a b@x.com"));
        Assert.Null(UserContactLike.ContainsPattern("   "));
    }

    [Theory]
    [InlineData("USA", "new york", true)]
    [InlineData(" united states ", "NY", true)]
    [InlineData("US", "Ontario", false)]
    [InlineData("US", "", false)]
    [InlineData("CA", "NY", false)]
    [InlineData(null, "NY", false)]
    public void UsState_NeedsUnitedStatesAndAListedState(string? country, string? state, bool ok)
        => Assert.Equal(ok, UserContactUsState.IsSatisfied(country, state));

    [Fact]
    public void UsState_AudienceMessage_EmptyForNobody_ListsThreeThenCounts()
    {
        Assert.Equal(string.Empty, UserContactUsState.AudienceMessage([" ", ""]));
        Assert.Equal("Add a US state for a@x.com before sending.", UserContactUsState.AudienceMessage(["a@x.com"]));
        Assert.Equal(
            "Add a US state for 5 recipients before sending: a, b, c and 2 more.",
            UserContactUsState.AudienceMessage(["a", "b", "c", "d", "e"]));
    }

    [Fact]
    public void ListEligibility_NeedsEmailActiveAndSubscribed_FirstReasonWins()
    {
        var ok = new UserContactEntity { Email = "a@x.com", Status = "Active" };
        Assert.True(UserContactListEligibility.IsEligible(ok));
        Assert.Null(UserContactListEligibility.IneligibilityReason(ok));
        Assert.True(UserContactListEligibility.IsEligible("a@x.com", null, null));

        var none = new UserContactEntity { Email = " ", Status = "Inactive", UnsubscribedAt = DateTime.UtcNow };
        Assert.Equal("This contact has no email address.", UserContactListEligibility.IneligibilityReason(none));
        Assert.False(UserContactListEligibility.IsEligible("a@x.com", "Active", DateTime.UtcNow));
        Assert.False(UserContactListEligibility.IsEligible("a@x.com", "active", null));
    }

    private static SqliteConnection Open()
    {
        var db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        return db;
    }

    private static void Exec(SqliteConnection db, string sql)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    private static List<string> Match(SqliteConnection db, string query)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = "SELECT name FROM t WHERE t MATCH @q ORDER BY rowid";
        cmd.Parameters.AddWithValue("@q", query);
        using var reader = cmd.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
            rows.Add(reader.GetString(0));
        return rows;
    }

    private static List<int> Query(SqliteConnection db, UserContactSearchCriteria criteria)
    {
        var sql = new StringBuilder("SELECT u.Id FROM UserContacts u WHERE 1 = 1");
        var parameters = new List<(string Name, object Value)>();
        UserContactSearchQuery.AppendSql(sql, parameters, criteria, requiringEmailable: false);
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql + " ORDER BY u.Id";
        UserContactSearchQuery.Bind(cmd, parameters);
        using var reader = cmd.ExecuteReader();
        var ids = new List<int>();
        while (reader.Read())
            ids.Add(reader.GetInt32(0));
        return ids;
    }
}
