/*
 * Covers the Quick Share recipient list, the US-state check QuickShareAudience runs before
 * sending, and the shared-link request behind the QR code. Contacts are seeded in a fresh database
 * and read through UserContactDataService; the link test sends through the real Refit client to a
 * ScriptedServer and inspects the JSON body it receives.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Sharing;

/// <summary>
/// Quick Share by email and the QR share link, through the pieces their dialogs send by (QuickShareDialog builds its
/// share request itself and loads WPF, so that request is not tested here).
/// </summary>
public sealed class QuickShareTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task QuickShare_KeepsEachAddressOnce_AndIsHeldBackForAMissingUsState()
    {
        await using (var db = _db.NewContext())
        {
            db.UserContacts.AddRange(
                new UserContactEntity { Id = 1, Name = "Ann", Email = "ann@acme.test", Country = "US", AdministrativeArea = "NY" },
                new UserContactEntity { Id = 2, Name = "Bo", Email = "bo@acme.test", Country = "US" });
            await db.SaveChangesAsync();
        }
        // The server has no scripted replies; the contacts checked below are the ones seeded
        // above.
        var contacts = new UserContactDataService(new ScriptedServer().Api(), FakeSettings.Create(new()), _db.Factory, NullLogger<UserContactDataService>.Instance);
        var audience = new QuickShareRecipientList();
        // Addresses are trimmed and compared without regard to case: the padded entry is added,
        // and the upper-case repeat is refused.
        Assert.True(audience.Add(" ann@acme.test "));
        Assert.False(audience.Add("ANN@acme.test"));
        Assert.True(audience.Add("bo@acme.test"));
        var emails = new List<string>();
        audience.CopyEmails(emails);
        // CopyEmails keeps the order of adding and the trimmed form.
        Assert.Equal(["ann@acme.test", "bo@acme.test"], emails);

        // Bo is a US contact with no AdministrativeArea, so he blocks sending; Ann, with NY,
        // passes.
        Assert.Equal("Add a US state for bo@acme.test before sending.",
            await QuickShareAudience.BlockMessageAsync(contacts, emails, requiresUsState: true, NullLogger.Instance));
        // With requiresUsState false the same list is not blocked.
        Assert.Null(await QuickShareAudience.BlockMessageAsync(contacts, emails, requiresUsState: false, NullLogger.Instance));
    }

    [Fact]
    public async Task QrLink_IsAskedForThePresentationAndContact_AndItsUrlRead()
    {
        var server = ScriptedServer.Json("""{"share_url":"https://share.test/x1"}""");

        var link = await server.Api().CreateSharedLinkAsync(QuickShareQrRequests.CreateLink(30, 41));

        Assert.Equal("https://share.test/x1", link.ShareUrl);
        var (path, body, method) = Assert.Single(server.Requests);
        Assert.Equal(("/api/shared-links", "POST"), (path, method.Method));
        var sent = JsonDocument.Parse(body!).RootElement;
        Assert.Equal((30, 41, "Link", "app"), (sent.GetProperty("presentation_id").GetInt32(), sent.GetProperty("user_contact_id").GetInt32(),
            sent.GetProperty("type").GetString(), sent.GetProperty("source").GetString()));
        // A contact id of 0 is refused when the request is built.
        Assert.Throws<ArgumentOutOfRangeException>(() => QuickShareQrRequests.CreateLink(30, 0));
    }
}
