using System.Text.Json;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Responses;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Email;

/// <summary>Send Email compose: the draft the session holds, its build-and-send request and the recipient verification gate.</summary>
public class ComposeSendTests
{
    [Fact]
    public async Task SendNow_PostsBuildAndSendWithRecipientsFilesAndCustomTags()
    {
        var server = ScriptedServer.Json("""{"campaign_id":12,"is_queued":true}""");
        var session = new SendEmailComposeSession();
        session.AddRecipient(new SendEmailComposeRecipient(1, "Ann Lee", "ann@acme.test"));
        session.AddRecipient(new SendEmailComposeRecipient(2, "Bo Ray", "bo@acme.test"));
        session.SelectTemplate(new ShareTemplateResponse { Id = 4, Subject = "Hello", HtmlBody = "<p>[INSERT LINKS HERE]</p>" },
            [new() { Id = 7, Slug = "event", TagName = "EVENT", IsRequired = true }, new() { Id = 8, Slug = "owner", IsCrmQuery = true }]);
        Assert.False(session.CanSend);
        session.SetCustomTagValue(7, "Expo");
        session.SetSelectedPresentations([new SendEmailComposePresentationSelection(30, "Deck")]);
        Assert.True(session.CanSend);

        var response = await server.Api().BuildAndSendCampaignAsync(SendEmailComposeCampaignPayload.SendNow(session.Draft));

        Assert.True(response.IsAccepted);
        var (path, body, method) = Assert.Single(server.Requests);
        Assert.Equal(("/api/mailcoach/campaigns/build-and-send", "POST"), (path, method.Method));
        var sent = JsonDocument.Parse(body!).RootElement;
        Assert.Equal((4, "Hello", "<p>{{ shared_links }}</p>", false),
            (sent.GetProperty("template_id").GetInt32(), sent.GetProperty("subject").GetString(), sent.GetProperty("body").GetString(),
                sent.GetProperty("is_scheduled").GetBoolean()));
        Assert.Equal(("[1,2]", "[30]"), (sent.GetProperty("user_contacts").GetRawText(), sent.GetProperty("presentations").GetRawText()));
        // Only the template's own fields are sent as custom tags; a CRM query tag is filled by the server.
        var tag = Assert.Single(sent.GetProperty("custom_tags").EnumerateArray());
        Assert.Equal((7, "Expo"), (tag.GetProperty("id").GetInt32(), tag.GetProperty("value").GetString()));
    }

    [Fact]
    public async Task RejectedAddressesAreBlocked_DisposableOnesAreNot_AndAcceptedOnesAreUncertain()
    {
        var server = ScriptedServer.Json("""{"is_invalid":true,"allows_verification":true,"email_deliverability_status":"rejected"}""");
        var prepare = SendEmailComposeRecipientPrepare.FromApi(server.Api(), () => true);
        var session = new SendEmailComposeSession { IsEmailVerificationAvailable = true };
        foreach (var (id, status) in new[] { (1, "rejected"), (2, "disposable"), (3, "accepted"), (4, "catchall"), (5, "tbd") })
        {
            var contact = new UserContactEntity { Id = id, Name = $"C{id}", Email = $"c{id}@acme.test", EmailDeliverabilityStatus = status };
            session.AddRecipient(await prepare.PrepareForAddAsync(session, SendEmailComposeRecipientPrepare.FromContact(contact)));
        }

        // Only the unverified address is checked with the server, which finds it rejected.
        Assert.Equal("/api/email-verification/verify", Assert.Single(server.Requests).PathAndQuery);
        Assert.Equal([1, 5], session.WillBounceBlockedRecipients.Select(r => r.Id));
        Assert.Equal(EmailDeliverabilityKind.RejectedAtSend, session.Recipients.Single(r => r.Id == 5).Deliverability);
        Assert.Equal([3], session.CautionDeliverabilityRecipients.Select(r => r.Id));
    }
}
