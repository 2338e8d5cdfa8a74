/*
 * Seeds five contacts and three email list memberships into a temporary database. It then checks
 * the email lookups and US-state reports of UserContactDataService and the eligible-contact list
 * of EmailListDataService. Ann's email has stray spaces and capitals, and Bo's region is not a US
 * state. Cy is inactive, Di is unsubscribed, and Ed lives outside the US. Ann, Bo and Di belong to
 * list 9.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

/// <summary>The local contact lookups Quick Share, compose and the email list member picker call.</summary>
public sealed class ContactLookupTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    private async Task Seed()
    {
        await using var db = _db.NewContext();
        db.UserContacts.AddRange(
            new UserContactEntity { Id = 1, Name = "Ann", Email = " Ann@Acme.test ", Country = "US", AdministrativeArea = "NY" },
            new UserContactEntity { Id = 2, Name = "Bo", Email = "bo@acme.test", Country = "US", AdministrativeArea = "Atlantis" },
            new UserContactEntity { Id = 3, Name = "Cy", Email = "cy@acme.test", Status = "Inactive" },
            new UserContactEntity { Id = 4, Name = "Di", Email = "di@acme.test", UnsubscribedAt = DateTime.UtcNow },
            new UserContactEntity { Id = 5, Name = "Ed", Email = "ed@acme.test", Country = "Canada" });
        db.UserContactEmailListMemberships.AddRange(
            new UserContactEmailListMembershipEntity { UserContactId = 1, EmailListId = 9, SubscriberId = 91 },
            new UserContactEmailListMembershipEntity { UserContactId = 2, EmailListId = 9, SubscriberId = 92 },
            new UserContactEmailListMembershipEntity { UserContactId = 4, EmailListId = 9, SubscriberId = 94 });
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// The API client is null, so only the lookups that read the local database can be called.
    /// </summary>
    private UserContactDataService Contacts() =>
        new(null!, FakeSettings.Create(new()), _db.Factory, NullLogger<UserContactDataService>.Instance);

    [Fact]
    public async Task EmailLookups_IgnoreCaseAndSpaces_AndSkipInactiveOrExcludedContacts()
    {
        await Seed();
        var contacts = Contacts();

        // Ann's stored email has spaces and capitals yet still matches; inactive Cy yields no
        // match.
        Assert.Equal(1, (await contacts.FindByEmailAsync("ann@ACME.test"))!.Id);
        Assert.Null(await contacts.FindByEmailAsync("cy@acme.test"));
        // The second argument lists contact ids to leave out: leaving out 2 keeps Ann, while
        // leaving out 1 leaves nothing.
        Assert.Equal([1], (await contacts.SearchExactEmailForComposeAsync(" ANN@acme.test", [2])).Select(c => c.Id));
        Assert.Empty(await contacts.SearchExactEmailForComposeAsync("ann@acme.test", [1]));
    }

    [Fact]
    public async Task UsStateGate_NamesRecipientsWithoutAUsState_AndEligibleContactsLeaveOutListMembers()
    {
        await Seed();
        var contacts = Contacts();

        // An address with no contact cannot have a state either.
        Assert.Equal(["bo@acme.test", "new@x.test"], await contacts.EmailsMissingUsStateAmongAsync(["ann@acme.test", "bo@acme.test", "new@x.test", "BO@acme.test"]));
        // From ids 1, 2, 5 and 99, Ann has NY, so only Bo and Ed are named. Id 99 has no contact
        // and is not listed here, unlike the unknown address in the call above.
        Assert.Equal(["bo@acme.test", "ed@acme.test"], await contacts.EmailsMissingUsStateAsync([1, 2, 5, 99]));
        // The unsubscribed member is not sent to, so it is not reported.
        Assert.Equal(["bo@acme.test"], await contacts.EmailsMissingUsStateOnListsAsync([9]));

        var lists = new EmailListDataService(null!, _db.Factory, new FixedConnectivity(false), NullLogger<EmailListDataService>.Instance);
        // Members Ann, Bo and Di of list 9 are left out and Cy is absent too, so only Ed remains;
        // a search text matching nobody gives an empty list.
        Assert.Equal([5], (await lists.GetEligibleContactsAsync(9)).Select(c => c.Id));
        Assert.Empty(await lists.GetEligibleContactsAsync(9, "zzz"));
    }
}
