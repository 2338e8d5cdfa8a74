/*
 * Checks contact search and filter rules against a temporary migrated database. Rows go in through
 * AddAsync and come back either through SearchService's full-text search or through
 * UserContactDataService.QueryAsync with filter criteria. Pure checks cover the US-state and
 * list-eligibility helpers. The _settings dictionary is read by every QueryAsync call, so setting
 * TeamId partway through a test changes how the later queries in that test filter. xUnit creates a
 * new instance for each test, so each test gets its own TempDb, which Dispose removes.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.AppLogic;

/// <summary>Contact search and eligibility rules; the searches run through the contacts page's query and the global search on the migrated database.</summary>
public sealed class ContactQueryRulesTests : IDisposable
{
    private readonly TempDb _db = new();
    /// <summary>
    /// Read through FakeSettings each time QueryAsync builds a new data service, so a value written
    /// here takes effect from the next query on.
    /// </summary>
    private readonly Dictionary<string, object?> _settings = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task PrefixSearch_SplitsLikeTheTokenizer_AndMatchesByPrefix()
    {
        // Runs of spaces are collapsed and the apostrophe splits a word, so "O'Brien" gives two
        // terms. Each term is quoted and given a trailing * so it matches by prefix.
        Assert.Equal("\"O\"* \"Brien\"* \"lab\"*", SqliteFts.BuildPrefixQuery("  O'Brien   lab "));
        // Input made only of quotes, operators and punctuation leaves no terms and gives an empty
        // string, not an empty quoted term.
        Assert.Equal(string.Empty, SqliteFts.BuildPrefixQuery("\"*-- ()"));
        await AddAsync(new() { Id = 1, Name = "Anne O'Brien", CompanyName = "Cardiology Lab" }, new() { Id = 2, Name = "Brian Lab" },
            new() { Id = 3, Name = "Annette Obrien" });
        var search = new SearchService(_db.Factory, NullLogger<SearchService>.Instance);

        // The terms are o, bri and card, and only contact 1 has a word starting with each of them;
        // "card" is found in its company name. Contact 3 fails on "bri" because its surname is the
        // single word Obrien, and contact 2 fails on "card".
        Assert.Equal(["1"], (await search.SearchAsync("o'bri card")).Contacts.Select(c => c.Id));
        // The prefix "ann" matches Anne and Annette but not Brian, so the total is 2.
        Assert.Equal(2, (await search.SearchAsync("ann")).ContactTotal);
        // Quotes and operators typed by the user become plain words, never FTS syntax.
        Assert.Empty((await search.SearchAsync("lab OR \"zzz")).Contacts);
    }

    [Fact]
    public async Task Filters_EscapeLikeWildcards_EmailAndNpiGoExactOnlyWhenComplete_DeliverabilityUsesApiText_ContactTypeExactForListedTeams()
    {
        await AddAsync(
            new() { Id = 1, Name = "A", CompanyName = "100% Pure", Email = "a@x.com", Npi = "1234567890", EmailDeliverabilityStatus = "VALID", ContactType = "Doc" },
            new() { Id = 2, Name = "B", CompanyName = "1000 Pure", Email = "ba@x.com", Npi = "12345678901", EmailDeliverabilityStatus = "invalid", ContactType = "Doctor" },
            new() { Id = 3, Name = "C", CompanyName = "Pure_Co", Email = "A@X.COM", EmailDeliverabilityStatus = "catchall" });

        // The % is escaped, so "100%" matches only the literal text and not "1000 Pure".
        Assert.Equal([1], await QueryAsync(new() { CompanyName = "100%" }));
        // An unescaped _ would match the "0 P" inside "1000 Pure". Escaped, it needs a literal
        // "0_P", which no company name contains.
        Assert.Empty(await QueryAsync(new() { CompanyName = "0_P" }));
        Assert.Equal([1, 3], await QueryAsync(new() { Email = " a@x.com " }));
        Assert.Equal([1, 2, 3], await QueryAsync(new() { Email = "a@x" }));
        // Ten digits count as a complete NPI and are matched exactly, so row 2's 11-digit value is
        // left out.
        Assert.Equal([1], await QueryAsync(new() { Npi = "1234567890" }));
        // Nine digits are incomplete, so a contains match returns both rows that hold them.
        Assert.Equal([1, 2], await QueryAsync(new() { Npi = "123456789" }));
        // Compared against the API's text, so "invalid" is not caught even though it contains
        // "valid".
        Assert.Equal([1], await QueryAsync(new() { EmailDeliverability = EmailDeliverabilityKind.Valid }));
        // By default contact type is a case-insensitive contains match, so "doc" finds both Doc
        // and Doctor.
        Assert.Equal([1, 2], await QueryAsync(new() { ContactType = "doc" }));
        // For a team listed in UserContactMimeniaTeam.Ids, contact type is compared exactly, so
        // Doctor drops out.
        _settings["TeamId"] = UserContactMimeniaTeam.Ids.First();
        Assert.Equal([1], await QueryAsync(new() { ContactType = "doc" }));

        // An address containing a space is not treated as complete.
        Assert.False(UserContactLike.IsExactEmail("a b@x.com"));
        // Whitespace-only input gives no pattern at all.
        Assert.Null(UserContactLike.ContainsPattern("   "));
    }

    /// <summary>
    /// Country aliases are accepted after trimming, and state names and codes are accepted ignoring
    /// case. An unlisted state, or a country outside the United States, fails.
    /// </summary>
    [Theory]
    [InlineData("USA", "new york", true)]
    [InlineData(" united states ", "NY", true)]
    [InlineData("US", "Ontario", false)]
    [InlineData("CA", "NY", false)]
    public void UsState_NeedsUnitedStatesAndAListedState(string? country, string? state, bool ok)
        => Assert.Equal(ok, UserContactUsState.IsSatisfied(country, state));

    [Fact]
    public void UsState_AudienceMessage_EmptyForNobody_ListsThreeThenCounts()
    {
        // Blank entries are ignored, so a list holding nothing else needs no message.
        Assert.Equal(string.Empty, UserContactUsState.AudienceMessage([" ", ""]));
        Assert.Equal("Add a US state for a@x.com before sending.", UserContactUsState.AudienceMessage(["a@x.com"]));
        // With five recipients the first three are named and the rest are counted: 5 - 3 = 2 more.
        Assert.Equal(
            "Add a US state for 5 recipients before sending: a, b, c and 2 more.",
            UserContactUsState.AudienceMessage(["a", "b", "c", "d", "e"]));
    }

    [Fact]
    public void ListEligibility_NeedsEmailActiveAndSubscribed_FirstReasonWins()
    {
        // Has an email, is "Active" and has no unsubscribe time, so it meets every condition.
        var ok = new UserContactEntity { Email = "a@x.com", Status = "Active" };
        Assert.True(UserContactListEligibility.IsEligible(ok));
        Assert.Null(UserContactListEligibility.IneligibilityReason(ok));
        // A null status passes this overload, while "active" below fails: status is checked
        // case-sensitively, but only when it is present.
        Assert.True(UserContactListEligibility.IsEligible("a@x.com", null, null));

        var none = new UserContactEntity { Email = " ", Status = "Inactive", UnsubscribedAt = DateTime.UtcNow };
        // All three conditions fail, and the missing email is reported because it is checked
        // first.
        Assert.Equal("This contact has no email address.", UserContactListEligibility.IneligibilityReason(none));
        Assert.False(UserContactListEligibility.IsEligible("a@x.com", "Active", DateTime.UtcNow));
        Assert.False(UserContactListEligibility.IsEligible("a@x.com", "active", null));
    }

    private async Task AddAsync(params UserContactEntity[] contacts)
    {
        // A fresh context per call, so later contexts read the saved rows from the database and
        // not from a change tracker.
        await using var db = _db.NewContext();
        db.UserContacts.AddRange(contacts);
        await db.SaveChangesAsync();
    }

    /// <summary>The contacts page's query: no search text, the applied filters, sorted by name.</summary>
    private async Task<IEnumerable<int>> QueryAsync(UserContactSearchCriteria criteria)
    {
        // These filter queries only read the local database, so no API client is passed.
        var contacts = new UserContactDataService(null!, FakeSettings.Create(_settings), _db.Factory, NullLogger<UserContactDataService>.Instance);
        // Empty search text with name ascending, so the ids come back in the order of names A, B,
        // C.
        return (await contacts.QueryAsync(string.Empty, criteria, "name", ascending: true)).Contacts.Select(c => c.Id);
    }
}
