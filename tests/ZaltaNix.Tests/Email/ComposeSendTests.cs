/*
 * Tests the Send Email compose flow. The view model is built over the scripted server, the
 * temporary database and a feedback sink that records messages. A draft is filled with recipients,
 * a template with tag fields and a file, and the test checks the exact build-and-send request and
 * the draft left afterwards. A second test passes contacts with different stored deliverability
 * statuses through the recipient-prepare step and checks which are blocked or flagged. The last
 * test checks that the spaces picker keeps an attached space the loaded catalogue lacks.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Tests.Email;

/// <summary>Send Email compose: the view model's send of the draft, and the recipient verification gate.</summary>
public sealed class ComposeSendTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task SendNow_PostsBuildAndSendWithRecipientsFilesAndCustomTags_ThenClearsTheDraft()
    {
        // Only build-and-send is given a campaign response, and the test reads back just that
        // request.
        var server = ScriptedServer.Json("{}").Route("/api/mailcoach/campaigns/build-and-send", """{"campaign_id":12,"is_queued":true}""");
        var settings = FakeSettings.Create(new());
        var shown = new Shown();
        var compose = new SendEmailComposeViewModel(new FixedConnectivity(true),
            new UserContactDataService(server.Api(), settings, _db.Factory, NullLogger<UserContactDataService>.Instance), null!, server.Api(), null!,
            settings, _db.Factory, shown, null!, new TeamCapabilitiesService(_db.Factory, settings, NullLogger<TeamCapabilitiesService>.Instance),
            NullLogger<SendEmailComposeViewModel>.Instance);
        // Initialize runs before recipients and the template are added.
        compose.Initialize();
        compose.AddRecipientForTesting(new SendEmailComposeRecipient(1, "Ann Lee", "ann@acme.test"));
        compose.AddRecipientForTesting(new SendEmailComposeRecipient(2, "Bo Ray", "bo@acme.test"));
        // The body carries the links placeholder. Tag 7 is a required template field, and tag 8 is
        // a CRM query tag.
        compose.ApplyTemplateForTesting(new ShareTemplateResponse { Id = 4, Subject = "Hello", HtmlBody = "<p>[INSERT LINKS HERE]</p>" },
            [new() { Id = 7, Slug = "event", TagName = "EVENT", IsRequired = true }, new() { Id = 8, Slug = "owner", IsCrmQuery = true }]);
        compose.ApplyFileSelections([new SendEmailComposePresentationSelection(30, "Deck")]);
        // Send stays disabled while the required EVENT tag has no value.
        Assert.False(compose.IsSendEnabled);
        // Single works because the CRM query tag gets no editable field, leaving only the EVENT
        // field.
        compose.TagFields.Single().Value = "Expo";

        await compose.SendCommand.ExecuteAsync(null);

        var (_, body, method) = Assert.Single(server.Requests, r => r.PathAndQuery == "/api/mailcoach/campaigns/build-and-send");
        Assert.Equal(HttpMethod.Post, method);
        var sent = JsonDocument.Parse(body!).RootElement;
        // The placeholder is replaced with the shared_links template variable, and a send-now
        // request is not scheduled.
        Assert.Equal((4, "Hello", "<p>{{ shared_links }}</p>", false),
            (sent.GetProperty("template_id").GetInt32(), sent.GetProperty("subject").GetString(), sent.GetProperty("body").GetString(),
                sent.GetProperty("is_scheduled").GetBoolean()));
        // Recipients and presentations are sent as arrays of their ids.
        Assert.Equal(("[1,2]", "[30]"), (sent.GetProperty("user_contacts").GetRawText(), sent.GetProperty("presentations").GetRawText()));
        // Only the template's own fields are sent as custom tags; a CRM query tag is filled by the server.
        var tag = Assert.Single(sent.GetProperty("custom_tags").EnumerateArray());
        Assert.Equal((7, "Expo"), (tag.GetProperty("id").GetInt32(), tag.GetProperty("value").GetString()));
        // Shown is a List, so Assert.Equal compares the recorded messages in order.
        Assert.Equal(["Email Sent"], shown);
        // The session holds no recipients after a successful send.
        Assert.Empty(compose.Session.Recipients);
    }

    [Fact]
    public async Task RejectedAddressesAreBlocked_DisposableOnesAreNot_AndAcceptedOnesAreUncertain()
    {
        // Every verify call gets the same body, which reports the address as rejected.
        var server = ScriptedServer.Json("""{"is_invalid":true,"allows_verification":true,"email_deliverability_status":"rejected"}""");
        var prepare = SendEmailComposeRecipientPrepare.FromApi(server.Api(), () => true);
        var session = new SendEmailComposeSession { IsEmailVerificationAvailable = true };
        // Each contact arrives with a stored status. Id 5's "tbd" is the only one that is not yet
        // decided.
        foreach (var (id, status) in new[] { (1, "rejected"), (2, "disposable"), (3, "accepted"), (4, "catchall"), (5, "tbd") })
        {
            var contact = new UserContactEntity { Id = id, Name = $"C{id}", Email = $"c{id}@acme.test", EmailDeliverabilityStatus = status };
            session.AddRecipient(await prepare.PrepareForAddAsync(session, SendEmailComposeRecipientPrepare.FromContact(contact)));
        }

        // Only the unverified address is checked with the server, which finds it rejected.
        Assert.Equal("/api/email-verification/verify", Assert.Single(server.Requests).PathAndQuery);
        // Blocked recipients are id 1, rejected by its stored status, and id 5, found rejected by
        // the server. The disposable id 2 is not blocked.
        Assert.Equal([1, 5], session.WillBounceBlockedRecipients.Select(r => r.Id));
        Assert.Equal(EmailDeliverabilityKind.RejectedAtSend, session.Recipients.Single(r => r.Id == 5).Deliverability);
        // Only the accepted id 3 gets a caution. The catch-all id 4 is neither blocked nor
        // cautioned.
        Assert.Equal([3], session.CautionDeliverabilityRecipients.Select(r => r.Id));
    }

    [Fact]
    public async Task SpacesPicker_KeepsAnAttachedSpaceTheLoadedCatalogDoesNotList()
    {
        var picker = new SendEmailComposeSpacesPickerViewModel(
            () => Task.FromResult(new List<SpaceResponse> { new() { Id = 1, Name = "Cardiology" } }), NullLogger.Instance);
        // Space 99 is attached before loading, and the catalogue does not list it.
        picker.Configure(null, [new SendEmailComposeSpaceSelection(99, "Booth visit")]);

        await picker.InitializeAsync();

        Assert.Equal([99], picker.BuildSelections().Select(s => s.Id));
    }

    /// <summary>
    /// Records each success message instead of showing it.
    /// </summary>
    private sealed class Shown : List<string>, ITransientSuccessFeedback
    {
        public void ShowSuccess(string message, string? title = null) => Add(message);
    }
}
