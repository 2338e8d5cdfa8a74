/*
 * Most tests script the JSON replies of a ScriptedServer and call one or two IZaltaNixApi methods
 * through Client. They then check what reached the server, meaning the path with its query, the
 * body, the method and the headers, and also the models read back. The replies use loose shapes:
 * numbers sent as text, lists with or without a data envelope, and nulls or empty arrays where
 * objects belong. The last test needs no server and only round-trips recent QR searches through
 * their serializer.
 */
using System.Text.Json;
using Refit;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Api;

/// <summary>
/// The generated Refit client with ApiJsonOptions and the offline handler, against a server the
/// test answers.
/// </summary>
public class ApiClientTests
{
    [Fact]
    public async Task Login_PostsSnakeCaseBody_AndReadsSnakeCaseReply()
    {
        var server = ScriptedServer.Json("""{"id":7,"api_token":"tok","current_team_id":3,"first_name":"Ada"}""");

        var login = await Client(server).LoginAsync(new LoginRequest { Email = "a@b.c", Password = "pw" });

        // The body is compared as an exact string, so the keys must be written in lower snake case
        // and nothing beyond email and password may be sent.
        Assert.Equal(("/api/app/login", """{"email":"a@b.c","password":"pw"}""", HttpMethod.Post), Assert.Single(server.Requests));
        // Headers[0] belongs to the single request above, and its Accept header must be exactly
        // application/json.
        Assert.Equal("application/json", server.Headers[0].Accept.ToString());
        // Keys such as api_token and current_team_id in the reply must land on ApiToken and
        // CurrentTeamId.
        Assert.Equal((7, "tok", 3, "Ada"), (login.Id, login.ApiToken, login.CurrentTeamId, login.FirstName));
    }

    [Fact]
    public async Task RequestBody_LeavesNullFieldsOut()
    {
        var server = ScriptedServer.Json("""{"id":1}""");

        await Client(server).UpdateUserAsync(new UserUpdateRequest { FirstName = "A", LastName = "B", Email = "e", CalendarUrl = null });

        using var body = JsonDocument.Parse(server.Requests[0].Body!);
        // Exactly three names in this order, with calendar_url absent: a null property is left out
        // of the body rather than written as null.
        Assert.Equal(["first_name", "last_name", "email"], body.RootElement.EnumerateObject().Select(p => p.Name));
    }

    [Fact]
    public async Task ContactPage_ReadsCountsAndCursorInTheirFlexibleShapes()
    {
        // count arrives as the string "12", total_count as the float 30.0 and next_cursor as null,
        // and all three must still be read.
        var server = ScriptedServer.Json("""{"data":[{"id":5,"email":"x@y.z"}],"count":"12","total_count":30.0,"has_more":true,"next_cursor":null}""");

        var page = await Client(server).GetUserContactsAsync(min: 4);

        // Only min is passed, so start_at=0, chunk=1000 and use_cursor=1 must be filled in without
        // the caller giving them.
        Assert.Equal("/api/user-contacts?min=4&start_at=0&chunk=1000&use_cursor=1", server.Requests[0].PathAndQuery);
        Assert.Equal(5, Assert.Single(page.Data).Id);
        // "12" becomes 12, 30.0 becomes 30 and the null cursor stays null.
        Assert.Equal((12, 30, null), (page.Count, page.TotalCount, page.NextCursor));
    }

    [Fact]
    public async Task CrmContacts_KeepRawFieldsAsJsonText_WhetherSentAsArrayOrAsText()
    {
        var server = ScriptedServer.Json("""[{"id":"a","raw":[{"k":1}]},{"id":"b","raw":"[2]"}]""");

        // min is given as the string "0031", and the query below shows that its leading zeros
        // survive.
        var contacts = await Client(server).GetCrmContactsAsync("salesforce", "0031", 1700000000);

        Assert.Equal("/api/salesforce/contacts?min=0031&start_at=1700000000", server.Requests[0].PathAndQuery);
        // The array form is kept as compact JSON text, and the string form is taken as its content
        // without being quoted again.
        Assert.Equal(["""[{"k":1}]""", "[2]"], contacts.Select(c => c.Raw));
    }

    [Fact]
    public async Task HaystackHistory_ReadsEnvelopedList_NumericText_AndUnixTimes()
    {
        // The list sits under data, video_duration is text and created_at is in Unix seconds.
        var server = ScriptedServer.Json("""{"data":[{"id":9,"question":"Q","answer_found":true,"created_at":1700000000,"sources":[{"presentation_id":4,"video_duration":"12.5","page_number":null}]}]}""");

        var history = await Client(server).GetHaystackHistoryAsync();

        Assert.Equal("/api/haystack/requests?include=mine&order_dir=desc&max=50", server.Requests[0].PathAndQuery);
        var item = Assert.Single(history);
        // The expected value has DateTimeKind.Utc, so the Unix seconds must be read as UTC and not
        // as local time.
        Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), item.CreatedAt);
        Assert.Equal(12.5, Assert.Single(item.Sources).VideoDuration);
    }

    [Fact]
    public async Task Playlists_ReadBareOrEnvelopedObjects()
    {
        // The first reply answers GetPlaylistsAsync with a list under data, and the second answers
        // CreatePlaylistAsync with a single object under data. The second call therefore relies on
        // the server handing out its replies in order.
        var server = ScriptedServer.Json("""{"data":[{"id":2,"uuid":"u2","name":"P","presentations":[{"id":11},{"id":10}]}]}""",
            """{"data":{"id":3,"uuid":"u3","name":"New"}}""");

        var playlists = await Client(server).GetPlaylistsAsync();
        var playlist = await Client(server).CreatePlaylistAsync(new PlaylistWriteRequest { Name = "New" });

        // The presentations keep the server's order, 11 before 10, with no sorting.
        Assert.Equal([11, 10], Assert.Single(playlists).Presentations.Select(p => p.Id));
        Assert.Equal(("u3", "New"), (playlist.Uuid, playlist.Name));
    }

    [Fact]
    public async Task Offline_FailsFastAsATransportError_WithoutReachingTheServer()
    {
        var server = ScriptedServer.Json("{}");

        // With online false, the offline handler rejects the call, and the failure surfaces as
        // ApiRequestException wrapping an HttpRequestException.
        var ex = await Assert.ThrowsAsync<ApiRequestException>(() => Client(server, online: false).GetStatusAsync());

        Assert.IsType<HttpRequestException>(ex.InnerException);
        // No request was recorded, which shows that the call failed before anything was sent.
        Assert.Empty(server.Requests);
    }

    [Fact]
    public async Task ScannedContact_ReadsEmptyAndLooseBlocks()
    {
        var server = ScriptedServer.Json("""
            {"id":3,"suggested":null,"apollo":[],"ocr":{"raw_text":"ACME","person_signals":{"first_name":"Ada","age":41,"tags":["x"]},"field_confidence":{"email":"0.5","phone":0.9,"bad":"n/a"}}}
            """);

        var dto = await Client(server).GetScannedContactAsync(3);

        // A null suggested block reads as an empty, non-null collection.
        Assert.Empty(dto.Suggested!);
        // An empty array where the apollo object belongs gives an apollo block with no candidates.
        Assert.Empty(dto.Apollo.Candidates);
        // Scalars are kept as text, so 41 becomes "41", while the tags array is left out.
        Assert.Equal(new Dictionary<string, string> { ["first_name"] = "Ada", ["age"] = "41" }, dto.Ocr.PersonSignals);
        // "0.5" is parsed as a number and 0.9 is kept as it is, while "n/a" cannot be parsed and
        // is dropped.
        Assert.Equal(new Dictionary<string, double> { ["email"] = 0.5, ["phone"] = 0.9 }, dto.Ocr.FieldConfidence);
    }

    [Fact]
    public void RecentQrSearches_RoundTripThroughTheJsonContext_NewestFirst()
    {
        var older = new QuickShareQrRecentSearch { Id = 1, Query = "ada", ContactName = "Ada", Timestamp = DateTimeOffset.FromUnixTimeSeconds(100) };
        var newer = new QuickShareQrRecentSearch { Id = 2, Query = "bob", ContactEmail = "b@c.d", Timestamp = DateTimeOffset.FromUnixTimeSeconds(200) };

        var json = QuickShareQrRecentSearches.Serialize([older, newer]);
        var loaded = QuickShareQrRecentSearches.Load(json);

        Assert.Contains("\"contactName\":\"Ada\"", json);
        // The searches were given oldest first, but after the round trip the one with timestamp
        // 200 comes first, and the absent ContactEmail of the older one stays null.
        Assert.Equal([(2, "bob", "b@c.d"), (1, "ada", null)], loaded.Select(s => (s.Id, s.Query, s.ContactEmail)));
    }

    /// <summary>
    /// Each call builds a fresh client over the same server, with FixedConnectivity reporting the
    /// given online state to the offline handler.
    /// </summary>
    private static IZaltaNixApi Client(ScriptedServer server, bool online = true) =>
        server.Api<IZaltaNixApi>(new OfflineFailFastHandler(new FixedConnectivity(online)));
}
