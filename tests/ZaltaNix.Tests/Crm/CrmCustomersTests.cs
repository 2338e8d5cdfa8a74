/*
 * Tests the CRM customer service against a scripted HTTP server and a temporary database. Each
 * test builds a CrmDataService with the Crm helper, which reads from both. Data reaches the
 * database in one of two ways: a sync downloads it from the routed contacts and accounts
 * endpoints, or SeedAsync writes rows straight into the table. The tests then check scoped search,
 * paging totals, selection of the current customer, and how a sync behaves when it is cancelled
 * partway.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Crm;

/// <summary>The CRM customer picker's service: download, list by scope and search, select.</summary>
public sealed class CrmCustomersTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own database, and Dispose
    /// releases it.
    /// </summary>
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task DownloadedCustomers_AreListedByScopeAndSearch_AndTheSelectedOneBecomesCurrent()
    {
        // Contacts return one row and accounts return two. One account is flagged as a person
        // account, and that flag is what splits the "people" scope from "accounts" below.
        var server = ScriptedServer.Json("[]")
            .Route("/api/hubspot/contacts", """[{"id":"c1","name":"Ann Lee","slug":"ann lee"}]""")
            .Route("/api/hubspot/accounts", """[{"id":"a1","name":"Acme Clinic","slug":"acme clinic"},{"id":"a2","name":"Bo Ray","slug":"bo ray","is_person_account":true}]""");
        var crm = Crm(server);
        bool? changed = null;
        // The handler is attached before the sync and the selection. If the event is never raised,
        // changed stays null and the final Assert.True fails.
        crm.CurrentCustomersChanged += (_, e) => changed = e.HasCurrent;

        // The returned count covers both endpoints: one contact plus two accounts gives 3.
        Assert.Equal(3, await crm.SyncCustomersAsync());

        // Names are sorted so the assertions do not depend on the order the service returns.
        async Task<string[]> Names(string? query, string scope) =>
            (await crm.SearchCustomersAsync(query, scope)).Items.Select(c => c.Name).Order().ToArray();
        Assert.Equal(["Acme Clinic", "Ann Lee", "Bo Ray"], await Names(null, "all"));
        Assert.Equal(["Acme Clinic"], await Names(null, "accounts"));
        Assert.Equal(["Bo Ray"], await Names(null, "people"));
        Assert.Equal(["Ann Lee"], await Names(null, "contacts"));
        // The lowercase prefix "acm" matches only "Acme Clinic", whatever the scope.
        Assert.Equal(["Acme Clinic"], await Names("acm", "all"));
        // Before any selection, the "selected" scope is empty.
        Assert.Empty(await Names(null, "selected"));

        var acme = Assert.Single((await crm.SearchCustomersAsync(null, "accounts")).Items);
        await crm.SelectCustomerAsync(acme.Id, null);

        Assert.Equal("Acme Clinic", Assert.Single(await crm.GetCurrentCustomersAsync()).Name);
        Assert.Equal(["Acme Clinic"], await Names(null, "selected"));
        // Selecting a customer also puts it in the "recent" scope.
        Assert.Equal(["Acme Clinic"], await Names(null, "recent"));
        Assert.True(changed);
    }

    /// <summary>
    /// The provider is set to "hubspot", which the /api/hubspot routes in the tests assume.
    /// </summary>
    private CrmDataService Crm(ScriptedServer server) =>
        new(server.Api(), _db.Factory, FakeSettings.Create(new() { ["CrmProvider"] = "hubspot" }), NullLogger<CrmDataService>.Instance);

    /// <summary>
    /// Rows are written straight to the table and do not pass through the server.
    /// </summary>
    private async Task SeedAsync(params CustomerEntity[] customers)
    {
        await using var db = _db.NewContext();
        db.Customers.AddRange(customers);
        await db.SaveChangesAsync();
    }

    [Fact]
    public async Task Search_CountsEveryMatch_NotOnlyThoseUpToThePage()
    {
        await SeedAsync(new() { ObjectId = "a1", Object = "Account", Name = "Acme Clinic", Slug = "acme clinic" },
            new() { ObjectId = "a2", Object = "Account", Name = "Acme Labs", Slug = "acme labs" },
            new() { ObjectId = "a3", Object = "Account", Name = "Acme Park", Slug = "acme park" });
        var crm = Crm(ScriptedServer.Json("[]"));
        // Seeded rows become searchable only after the customer index is rebuilt.
        await crm.RebuildCustomerFtsAsync();

        // With limit 1, one item comes back, but the total still counts all three "acme" matches.
        var (items, total) = await crm.SearchCustomersAsync("acme", "all", offset: 0, limit: 1);

        Assert.Equal((1, 3), (items.Count, total));
    }

    [Fact]
    public async Task DeepLink_ToTheCustomerAlreadyCurrent_KeepsItCurrent()
    {
        // The customer is already current, so resolving it again must not turn the flag off.
        await SeedAsync(new CustomerEntity { ObjectId = "a1", Object = "Account", Name = "Acme Clinic", Slug = "acme clinic", IsCurrent = true });
        var crm = Crm(ScriptedServer.Json("[]"));

        await crm.ResolveAndSelectCustomerAsync("Account", "a1", null);

        Assert.Equal("Acme Clinic", Assert.Single(await crm.GetCurrentCustomersAsync()).Name);
    }

    /// <summary>
    /// The token is cancelled on the first progress report, which stops the sync after its first
    /// page is stored.
    /// </summary>
    private sealed class CancelOnReport(CancellationTokenSource cts) : IProgress<int>
    {
        public void Report(int value) => cts.Cancel();
    }

    [Fact]
    public async Task Sync_CancelledAfterTheFirstPage_KeepsTheWatermark_SoTheRestIsFetchedNextTime()
    {
        var server = ScriptedServer.Json("[]")
            .Route("/api/hubspot/contacts", """[{"id":"c1","name":"Ann Lee","slug":"ann lee"}]""");
        using var cts = new CancellationTokenSource();

        // The cancelled sync returns without throwing, as this plain await shows.
        await Crm(server).SyncCustomersAsync(new CancelOnReport(cts), ct: cts.Token);

        await using var db = _db.NewContext();
        Assert.Equal("Ann Lee", (await db.Customers.SingleAsync()).Name);
        // No sync-state row for "contacts" is written, so the next sync does not skip what this
        // one never fetched.
        Assert.Null(await db.CrmSyncState.FindAsync("contacts"));
    }
}
