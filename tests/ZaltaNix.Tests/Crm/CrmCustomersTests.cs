using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;
using ZaltaNix.Tests.Services2;

namespace ZaltaNix.Tests.Crm;

/// <summary>The CRM customer picker's service: download, list by scope and search, select.</summary>
public sealed class CrmCustomersTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task DownloadedCustomers_AreListedByScopeAndSearch_AndTheSelectedOneBecomesCurrent()
    {
        var server = ScriptedServer.Json("[]")
            .Route("/api/hubspot/contacts", """[{"id":"c1","name":"Ann Lee","slug":"ann lee"}]""")
            .Route("/api/hubspot/accounts", """[{"id":"a1","name":"Acme Clinic","slug":"acme clinic"},{"id":"a2","name":"Bo Ray","slug":"bo ray","is_person_account":true}]""");
        var crm = new CrmDataService(server.Api(), _db.Factory, FakeSettings.Create(new() { ["CrmProvider"] = "hubspot" }),
            NullLogger<CrmDataService>.Instance);
        bool? changed = null;
        crm.CurrentCustomersChanged += (_, e) => changed = e.HasCurrent;

        Assert.Equal(3, await crm.SyncCustomersAsync());

        async Task<string[]> Names(string? query, string scope) =>
            (await crm.SearchCustomersAsync(query, scope)).Items.Select(c => c.Name).Order().ToArray();
        Assert.Equal(["Acme Clinic", "Ann Lee", "Bo Ray"], await Names(null, "all"));
        Assert.Equal(["Acme Clinic"], await Names(null, "accounts"));
        Assert.Equal(["Bo Ray"], await Names(null, "people"));
        Assert.Equal(["Ann Lee"], await Names(null, "contacts"));
        Assert.Equal(["Acme Clinic"], await Names("acm", "all"));
        Assert.Empty(await Names(null, "selected"));

        var acme = Assert.Single((await crm.SearchCustomersAsync(null, "accounts")).Items);
        await crm.SelectCustomerAsync(acme.Id, null);

        Assert.Equal("Acme Clinic", Assert.Single(await crm.GetCurrentCustomersAsync()).Name);
        Assert.Equal(["Acme Clinic"], await Names(null, "selected"));
        Assert.Equal(["Acme Clinic"], await Names(null, "recent"));
        Assert.True(changed);
    }
}
