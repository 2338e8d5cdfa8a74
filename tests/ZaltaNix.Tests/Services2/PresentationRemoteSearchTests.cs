using System.Net;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using Refit;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Serialization;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services2;

/// <summary>Remote presentation search through the generated API client, against a server the test answers.</summary>
public class PresentationRemoteSearchTests
{
    [Fact]
    public async Task Search_SendsTheTrimmedQuery_AndMapsHitsInRankOrderWithTheServersEvent()
    {
        var server = new SearchServer("""{"hits":[{"id":5,"name":"Cardio"},{"id":3},{"id":5}],"search_event_uuid":"ev-1"}""");

        var page = await Service(server).SearchPresentationsAsync("  cardio  ");

        Assert.Equal("/api/presentations/search", server.Path);
        Assert.Equal("windows", server.SearchSource);
        Assert.Equal("""{"query":"cardio","limit":500}""", server.Body);
        Assert.Equal([5, 3], page!.HitPresentationIds);
        Assert.Equal(3, page.Hits.Count);
        Assert.Equal("ev-1", page.SearchEventUuid);
    }

    [Fact]
    public async Task Search_GivesNoPage_WhenOfflineBlankOrFailing_SoTheCallerSearchesLocally()
    {
        var server = new SearchServer("{}");
        Assert.Null(await Service(server, online: false).SearchPresentationsAsync("cardio"));
        Assert.Null(await Service(server).SearchPresentationsAsync("   "));
        Assert.Null(server.Path);

        Assert.Null(await Service(new SearchServer("""{"message":"down"}""", HttpStatusCode.InternalServerError)).SearchPresentationsAsync("cardio"));
        // A page without hits still counts as the server's answer (an empty result).
        Assert.Empty((await Service(new SearchServer("""{"hits":null}""")).SearchPresentationsAsync("x"))!.HitPresentationIds);
    }

    private static PresentationRemoteSearchService Service(SearchServer server, bool online = true)
    {
        var settings = new RefitSettings(new SystemTextJsonContentSerializer(ApiJsonOptions.Create()));
        var http = new HttpClient(server) { BaseAddress = new Uri("https://api.test") };
        return new PresentationRemoteSearchService(
            RestService.ForGenerated<IZaltaNixApi>(http, settings),
            new Connectivity(online),
            NullLogger<PresentationRemoteSearchService>.Instance);
    }

    private sealed class SearchServer(string reply, HttpStatusCode status = HttpStatusCode.OK) : HttpMessageHandler
    {
        public string? Path { get; private set; }
        public string? Body { get; private set; }
        public string? SearchSource { get; private set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Path = request.RequestUri!.AbsolutePath;
            SearchSource = request.Headers.TryGetValues("X-ML-Search-Source", out var v) ? v.Single() : null;
            Body = request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            return new HttpResponseMessage(status) { RequestMessage = request, Content = new StringContent(reply, Encoding.UTF8, "application/json") };
        }
    }

    private sealed class Connectivity(bool isConnected) : IConnectivityService
    {
        public bool IsConnected => isConnected;
        public event EventHandler<bool>? ConnectivityChanged { add { } remove { } }
        public void ReconcileFromOs() { }
    }
}
