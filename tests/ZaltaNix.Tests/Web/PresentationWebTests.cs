/*
 * Starts a PresentationWebServer on a temp content folder and checks that its API answers only
 * requests that carry the exact loopback secret, whether in a header, the query or a cookie.
 * Static files are served, gzip-compressed when the client asks for it. Also checks that
 * BridgeListPaging parses limit and cursor values and slices rows into a data/meta envelope with a
 * next cursor. The Server helper skips the constructor and sets private fields by reflection.
 */
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using static ZaltaNix.Services.BridgeListPaging;

namespace ZaltaNix.Tests.Web;

public class PresentationWebTests
{
    /// <summary>
    /// The server's constructor asks App for the UI dispatcher, which loads WPF, so the server is made without it and
    /// given the constructor's fields that starting and serving read: the id, content folder, logger, lock and secret.
    /// </summary>
    [Fact]
    public async Task Server_ServesTheContentCompressed_AndItsApiOnlyWithTheLoopbackSecret()
    {
        var content = Directory.CreateTempSubdirectory();
        File.WriteAllText(Path.Combine(content.FullName, "index.html"), "<h1>Deck</h1>");
        File.WriteAllText(Path.Combine(content.FullName, "app.js"), "go();");
        var server = Server(content.FullName);
        Assert.True(await server.StartAsync());
        var client = new HttpClient { BaseAddress = new Uri(server.BaseUrl) };
        var secret = server.LoopbackSecret;
        try
        {
            const string api = "/zaltanix/api?method=screenshot";
            const string answer = "{\"message\":\"Screenshot is deprecated\"}";
            // With no secret at all, the reply is 401 with a JSON error body.
            var refused = await client.GetAsync(api);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Equal("application/json", refused.Content.Headers.ContentType?.MediaType);
            Assert.Equal("{\"error\":\"unauthorized\"}", await refused.Content.ReadAsStringAsync());
            // A lowercased copy of the secret is refused, so the comparison is case-sensitive.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync($"{api}&{PresentationLoopbackAuth.QueryName}={secret.ToLowerInvariant()}")).StatusCode);

            var byHeader = new HttpRequestMessage(HttpMethod.Get, api);
            byHeader.Headers.Add(PresentationLoopbackAuth.HeaderName, secret);
            var byCookie = new HttpRequestMessage(HttpMethod.Get, api);
            // The secret cookie is found even when other cookies come before it.
            byCookie.Headers.Add("Cookie", $"other=1; {PresentationLoopbackAuth.CookieName}={secret}");
            Assert.Equal(answer, await (await client.SendAsync(byHeader)).Content.ReadAsStringAsync());
            Assert.Equal(answer, await client.GetStringAsync($"{api}&{PresentationLoopbackAuth.QueryName}={secret}"));
            Assert.Equal(answer, await (await client.SendAsync(byCookie)).Content.ReadAsStringAsync());

            var index = new HttpRequestMessage(HttpMethod.Get, "/");
            // Asking for gzip makes the index come back gzip-encoded, while app.js, requested
            // without that header, arrives as plain text.
            index.Headers.AcceptEncoding.ParseAdd("gzip");
            var page = await client.SendAsync(index);
            Assert.Equal("gzip", Assert.Single(page.Content.Headers.ContentEncoding));
            using var unzipped = new StreamReader(new GZipStream(await page.Content.ReadAsStreamAsync(), CompressionMode.Decompress));
            Assert.Equal("<h1>Deck</h1>", await unzipped.ReadToEndAsync());
            Assert.Equal("go();", await client.GetStringAsync("/app.js"));
        }
        finally
        {
            client.Dispose();
            // Stopping in finally releases the listener even when an assertion fails. The check of
            // IsRunning afterwards confirms that the stop took effect.
            await server.StopAsync();
            content.Delete(true);
        }
        Assert.False(server.IsRunning);
    }

    [Fact]
    public void Paging_NeedsLimit_EmptyIsInvalid_LastKeyWins_IntegerCursorMustBeNonNegative_NextOnlyPastTheLimit()
    {
        // P turns tuple pairs into the KeyValuePair sequence that Parse takes, with the cursor
        // kind chosen per case.
        static Result<PageRequest, PagingError> P(CursorKind kind, params (string, string?)[] q) =>
            Parse(q.Select(p => new KeyValuePair<string, string?>(p.Item1, p.Item2)), kind);

        // A cursor without any limit gives MissingLimit, whereas an empty limit counts as invalid
        // rather than missing.
        Assert.Equal(PagingError.MissingLimit, P(CursorKind.StringId, ("cursor", "a")).Error);
        Assert.Equal(PagingError.InvalidLimit, P(CursorKind.StringId, ("limit", "")).Error);
        // 5001 is above the allowed maximum for limit.
        Assert.Equal(PagingError.InvalidLimit, P(CursorKind.StringId, ("limit", "5001")).Error);
        // Keys match regardless of case, and the later LIMIT=9 replaces 5. The integer cursor
        // "007" comes back as "7".
        Assert.Equal(new PageRequest("7", 9), P(CursorKind.IntegerId, ("limit", "5"), ("LIMIT", "9"), ("cursor", "007")).Value);
        // A negative integer cursor is rejected.
        Assert.Equal(PagingError.InvalidCursor, P(CursorKind.IntegerId, ("limit", "1"), ("cursor", "-1")).Error);
        // An empty string cursor means no cursor.
        Assert.Equal(new PageRequest(null, 1), P(CursorKind.StringId, ("limit", "1"), ("cursor", "")).Value);

        var rows = new[] { "1", "2", "3" }.Select(id => new Row(id, new { id })).ToList();
        // Three rows with limit 2 show rows "1" and "2", and next is the last visible id, "2".
        var (visible, next) = Slice(rows, 2);
        Assert.Equal("{\"data\":[{\"id\":\"1\"},{\"id\":\"2\"}],\"meta\":{\"pagination\":{\"count\":2,\"next\":\"2\"}}}",
            JsonSerializer.Serialize(MakeEnvelope(visible, next)));
        // When the limit equals the row count, no next cursor is given.
        var (all, none) = Slice(rows, 3);
        Assert.Equal(3, all.Count);
        Assert.Null(none);
    }

    private static PresentationWebServer Server(string contentDirectory)
    {
        // The uninitialized server has every field at its default apart from the ones set below,
        // so only members that rely on these fields are usable.
        var server = (PresentationWebServer)RuntimeHelpers.GetUninitializedObject(typeof(PresentationWebServer));
        // The LoopbackSecret property is filled through its backing field, so the test and the
        // server both read the one secret made by CreateSecret.
        foreach (var (field, value) in new (string, object)[]
                 {
                     ("_presentationId", 42), ("_contentDirectory", contentDirectory), ("_logger", NullLogger<PresentationWebServer>.Instance),
                     ("_lifecycleLock", new object()), ("<LoopbackSecret>k__BackingField", PresentationLoopbackAuth.CreateSecret()),
                 })
            typeof(PresentationWebServer).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(server, value);
        return server;
    }
}
