using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Engine.Internal;
using GenHTTP.Modules.Files;
using GenHTTP.Modules.Functional;
using GenHTTP.Modules.Layouting;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using static ZaltaNix.Services.BridgeListPaging;

namespace ZaltaNix.Tests.Web;

public class PresentationWebTests
{
    [Fact]
    public async Task LoopbackGuard_RefusesApiWithoutSecret_AcceptsHeaderQueryCookie_PassesFilesThrough()
    {
        var content = Directory.CreateTempSubdirectory();
        File.WriteAllText(Path.Combine(content.FullName, "app.js"), "go();");
        var secret = PresentationLoopbackAuth.CreateSecret();
        var api = Inline.Create().Get("zaltanix/api/ping/:id", (string id) => new { id });
        var files = Assets.From(content.FullName);
        var (host, client) = await StartAsync(Layout.Create().Add(api).Add(files),
            new PresentationLoopbackAuthBuilder(secret, NullLogger.Instance));
        try
        {
            var refused = await client.GetAsync("/zaltanix/api/ping/7");
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Equal("application/json", refused.Content.Headers.ContentType?.MediaType);
            Assert.Equal("{\"error\":\"unauthorized\"}", await refused.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/zaltanix/api/ping/7?ml_s=" + secret.ToLowerInvariant())).StatusCode);

            var byHeader = new HttpRequestMessage(HttpMethod.Get, "/zaltanix/api/ping/7");
            byHeader.Headers.Add(PresentationLoopbackAuth.HeaderName, secret);
            var byCookie = new HttpRequestMessage(HttpMethod.Get, "/zaltanix/api/ping/9");
            byCookie.Headers.Add("Cookie", $"other=1; {PresentationLoopbackAuth.CookieName}={secret}");
            Assert.Equal("{\"id\":\"7\"}", await (await client.SendAsync(byHeader)).Content.ReadAsStringAsync());
            Assert.Equal("{\"id\":\"8\"}", await client.GetStringAsync($"/zaltanix/api/ping/8?{PresentationLoopbackAuth.QueryName}={secret}"));
            Assert.Equal("{\"id\":\"9\"}", await (await client.SendAsync(byCookie)).Content.ReadAsStringAsync());

            Assert.Equal("go();", await client.GetStringAsync("/app.js"));
        }
        finally
        {
            client.Dispose();
            await host.StopAsync();
            content.Delete(true);
        }
    }

    [Fact]
    public void Paging_NeedsLimit_EmptyIsInvalid_LastKeyWins_IntegerCursorMustBeNonNegative_NextOnlyPastTheLimit()
    {
        static Result<PageRequest, PagingError> P(CursorKind kind, params (string, string?)[] q) =>
            Parse(q.Select(p => new KeyValuePair<string, string?>(p.Item1, p.Item2)), kind);

        Assert.Equal(PagingError.MissingLimit, P(CursorKind.StringId, ("cursor", "a")).Error);
        Assert.Equal(PagingError.InvalidLimit, P(CursorKind.StringId, ("limit", "")).Error);
        Assert.Equal(PagingError.InvalidLimit, P(CursorKind.StringId, ("limit", "5001")).Error);
        Assert.Equal(new PageRequest("7", 9), P(CursorKind.IntegerId, ("limit", "5"), ("LIMIT", "9"), ("cursor", "007")).Value);
        Assert.Equal(PagingError.InvalidCursor, P(CursorKind.IntegerId, ("limit", "1"), ("cursor", "-1")).Error);
        Assert.Equal(new PageRequest(null, 1), P(CursorKind.StringId, ("limit", "1"), ("cursor", "")).Value);

        var rows = new[] { "1", "2", "3" }.Select(id => new Row(id, new { id })).ToList();
        var (visible, next) = Slice(rows, 2);
        Assert.Equal("{\"data\":[{\"id\":\"1\"},{\"id\":\"2\"}],\"meta\":{\"pagination\":{\"count\":2,\"next\":\"2\"}}}",
            JsonSerializer.Serialize(MakeEnvelope(visible, next)));
        var (all, none) = Slice(rows, 3);
        Assert.Equal(3, all.Count);
        Assert.Null(none);
    }

    private static async Task<(IServerHost Host, HttpClient Client)> StartAsync(IHandlerBuilder handler, params IConcernBuilder[] concerns)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        var host = Host.Create().Handler(handler);
        foreach (var concern in concerns)
            host.Add(concern);
        await host.Bind(IPAddress.Loopback, (ushort)port).StartAsync();
        return (host, new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") });
    }
}
