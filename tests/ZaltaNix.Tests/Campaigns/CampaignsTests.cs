/*
 * Runs one campaign through its lifecycle with CampaignsService against a scripted server that
 * answers in order: list, fetch, send now, cancel, fetch again, delete. The service is built with
 * a SentEmailsService that shares the same API client, settings and connectivity. The last
 * assertion pins the method and path of each request, so the order of calls in the test has to
 * match the order of the scripted replies.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Campaigns;

/// <summary>The campaigns list and detail actions through CampaignsService, as App builds it.</summary>
public class CampaignsTests
{
    [Fact]
    public async Task Campaigns_AreListed_ThenAScheduledOneIsSentNowCanceledAndDeleted()
    {
        // One reply per request, used in sequence.
        var server = ScriptedServer.Json(
            """{"data":[{"id":3,"name":"Spring"}],"meta":{"cursor":{"next":"n2"},"pagination":{"total":4}}}""",
            """{"data":{"name":"Spring","is_scheduled":true}}""",
            """{"campaign_id":3,"success":true,"is_sending":true}""",
            """{"campaign_id":3,"success":true,"is_canceled":true}""",
            """{"data":{"id":3,"is_canceled":true}}""",
            """{"campaign_id":3,"success":true}""");
        var settings = FakeSettings.Create(new() { ["UserId"] = 5 });
        var connectivity = new FixedConnectivity(true);
        var api = server.Api();
        var campaigns = new CampaignsService(api, new SentEmailsService(api, settings, connectivity, NullLogger<SentEmailsService>.Instance),
            settings, connectivity, NullLogger<CampaignsService>.Instance);

        var page = await campaigns.FetchCampaignsAsync();
        // The cursor comes from meta.cursor.next and the total from meta.pagination.total.
        Assert.Equal((3, "n2", 4), (Assert.Single(page.Data).Id, page.NextCursor, page.Total));

        var scheduled = await campaigns.FetchCampaignAsync(3);
        // The detail body carries no id, so the id shown is the one requested. A scheduled
        // campaign can be sent now or canceled, but not deleted.
        Assert.Equal((3, true, true, false), (scheduled.Id, scheduled.CanSendImmediately, scheduled.CanCancel, scheduled.CanDelete));
        Assert.True((await campaigns.SendImmediatelyAsync(3)).IsSending);
        Assert.True((await campaigns.CancelAsync(3)).IsCanceled);
        // The refetched body reports is_canceled, which is what makes deletion allowed.
        Assert.True((await campaigns.FetchCampaignAsync(3)).CanDelete);
        Assert.True((await campaigns.DeleteAsync(3)).Success);

        // The list request asks for 50 per page and is sent under the user path, while the actions
        // use the campaign path.
        Assert.Equal([("GET", "/api/user/mailcoach/campaigns?per_page=50"), ("GET", "/api/mailcoach/campaigns/3"),
            ("POST", "/api/mailcoach/campaigns/3/send-immediately"), ("POST", "/api/mailcoach/campaigns/3/cancel"),
            ("GET", "/api/mailcoach/campaigns/3"), ("DELETE", "/api/mailcoach/campaigns/3")],
            server.Requests.Select(r => (r.Method.Method, r.PathAndQuery)));
    }
}
