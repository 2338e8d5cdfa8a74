/*
 * Runs PresentationRemoteSearchService against a scripted server. It checks the request that goes
 * out and how the reply is mapped. Offline or with a blank query the service returns null without
 * sending anything, and it also returns null when the server answers with an error.
 */
using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

/// <summary>Remote presentation search through the generated API client, against a server the test answers.</summary>
public class PresentationRemoteSearchTests
{
    [Fact]
    public async Task Search_SendsTheTrimmedQuery_AndMapsHitsInRankOrderWithTheServersEvent()
    {
        var server = ScriptedServer.Json("""{"hits":[{"id":5,"name":"Cardio"},{"id":3},{"id":5}],"search_event_uuid":"ev-1"}""");

        var page = await Service(server).SearchPresentationsAsync("  cardio  ");

        // The query is trimmed before it is sent, and the limit is 500.
        Assert.Equal(("/api/presentations/search", """{"query":"cardio","limit":500}"""), (server.Requests[0].PathAndQuery, server.Requests[0].Body));
        // The search request carries the X-ML-Search-Source header with the value windows.
        Assert.Equal(["windows"], server.Headers[0].GetValues("X-ML-Search-Source"));
        // Hit ids keep rank order with repeats removed, so 5, 3, 5 becomes 5, 3, while Hits keeps
        // all three entries.
        Assert.Equal([5, 3], page!.HitPresentationIds);
        Assert.Equal(3, page.Hits.Count);
        Assert.Equal("ev-1", page.SearchEventUuid);
    }

    [Fact]
    public async Task Search_GivesNoPage_WhenOfflineBlankOrFailing_SoTheCallerSearchesLocally()
    {
        var server = ScriptedServer.Json("{}");
        Assert.Null(await Service(server, online: false).SearchPresentationsAsync("cardio"));
        Assert.Null(await Service(server).SearchPresentationsAsync("   "));
        // Neither the offline call nor the blank query reached the server.
        Assert.Empty(server.Requests);

        Assert.Null(await Service(new ScriptedServer((HttpStatusCode.InternalServerError, """{"message":"down"}"""))).SearchPresentationsAsync("cardio"));
        // A page without hits still counts as the server's answer (an empty result).
        Assert.Empty((await Service(ScriptedServer.Json("""{"hits":null}""")).SearchPresentationsAsync("x"))!.HitPresentationIds);
    }

    private static PresentationRemoteSearchService Service(ScriptedServer server, bool online = true) =>
        new(server.Api(), new FixedConnectivity(online), NullLogger<PresentationRemoteSearchService>.Instance);
}
