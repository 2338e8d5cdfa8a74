/*
 * Tests EmailListDataService as it talks to the scripted server and stores results in the
 * temporary database. The server answers with queued bodies, one per request, in the order the
 * calls are made. The tests check both the recorded method and path of each request and what the
 * local store returns afterwards. Lists go through create, rename, copy and delete. Members are
 * added and removed, and the subscriber count is taken from the server's list refresh.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.EmailLists;

/// <summary>Email lists and their members through EmailListDataService, as App builds it.</summary>
public sealed class EmailListTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    /// <summary>
    /// Connectivity is fixed to online, so every change goes to the server.
    /// </summary>
    private EmailListDataService Lists(ScriptedServer server) =>
        new(server.Api(), _db.Factory, new FixedConnectivity(true), NullLogger<EmailListDataService>.Instance);

    /// <summary>
    /// The calls are reduced to method and path so the whole sequence compares in one assertion.
    /// </summary>
    private static (string, string)[] Calls(ScriptedServer server) =>
        server.Requests.Select(r => (r.Method.Method, r.PathAndQuery)).ToArray();

    [Fact]
    public async Task List_IsCreatedRenamedCopiedAndDeleted_OnTheServerAndLocally()
    {
        // There are four bodies, one each for create, update, copy and delete. The short name that
        // is refused sends no request and uses none of them.
        var server = ScriptedServer.Json(
            """{"id":9,"name":"Spring launch","description":"Leads"}""",
            """{"id":9,"name":"Spring launch 2","description":"Leads"}""",
            """{"id":10,"name":"Spring launch 2 - COPY"}""",
            "{}");
        var lists = Lists(server);

        // A name under five characters is refused before any request.
        await Assert.ThrowsAsync<ArgumentException>(() => lists.CreateListAsync("Sprg", null));
        // The surrounding spaces are trimmed before sending, as the name checked in the first
        // request shows.
        await lists.CreateListAsync(" Spring launch ", "Leads");
        await lists.UpdateListAsync(9, "Spring launch 2", "Leads");
        await lists.CopyListAsync(9, "Spring launch 2 - COPY");
        // The local store now holds the renamed list and its copy.
        Assert.Equal(["Spring launch 2", "Spring launch 2 - COPY"], (await lists.GetListsAsync()).Select(l => l.Name).Order());
        await lists.DeleteListAsync(9);

        Assert.Equal([("POST", "/api/mailcoach/lists"), ("PUT", "/api/mailcoach/lists/9"), ("POST", "/api/mailcoach/lists/9/copy"),
            ("DELETE", "/api/mailcoach/lists/9")], Calls(server));
        Assert.Equal("Spring launch", JsonDocument.Parse(server.Requests[0].Body!).RootElement.GetProperty("name").GetString());
        // After the delete, only the copy with id 10 remains locally.
        Assert.Equal([10], (await lists.GetListsAsync()).Select(l => l.Id));
    }

    [Fact]
    public async Task Members_AreAddedThenRemoved_AndTheListCountFollowsTheServer()
    {
        await using (var db = _db.NewContext())
        {
            // List 9 is seeded locally so the refreshed subscriber count has a row to land in.
            db.EmailLists.Add(new EmailListEntity { Id = 9, Name = "Spring launch" });
            await db.SaveChangesAsync();
        }
        // The bodies answer, in order: the add, a single subscriber page whose next cursor is
        // null, a list refresh, the delete, and a second list refresh.
        var server = ScriptedServer.Json(
            """{"success":true,"new_subscribers":2}""",
            """{"data":[{"id":91,"email":"ann@acme.test","email_list_id":9,"user_contact_id":1},{"id":92,"email":"bo@acme.test","email_list_id":9,"user_contact_id":2}],"meta":{"cursor":{"next":null}}}""",
            """{"id":9,"name":"Spring launch","subscriber_count":2}""",
            "{}",
            """{"id":9,"name":"Spring launch","subscriber_count":1}""");
        var lists = Lists(server);

        Assert.True((await lists.AddContactsAsync(9, [1, 2])).Success);
        Assert.Equal([91, 92], (await lists.GetSubscribersAsync(9)).Select(s => s.Id));
        await lists.RemoveSubscribersAsync(9, [91]);

        // The call list below has only one subscribers GET, so this second read comes from local
        // storage after the removal.
        Assert.Equal([92], (await lists.GetSubscribersAsync(9)).Select(s => s.Id));
        // The count of 1 comes from the list refresh that follows the DELETE. This read makes no
        // request of its own.
        Assert.Equal(1, (await lists.GetListAsync(9))!.SubscriberCount);
        Assert.Equal([("POST", "/api/mailcoach/lists/9/contacts"), ("GET", "/api/mailcoach/lists/9/subscribers?per_page=500"),
            ("GET", "/api/mailcoach/lists/9"), ("DELETE", "/api/mailcoach/lists/9/subscribers"), ("GET", "/api/mailcoach/lists/9")], Calls(server));
        Assert.Equal("[1,2]", JsonDocument.Parse(server.Requests[0].Body!).RootElement.GetProperty("contacts").GetRawText());
        Assert.Equal("[91]", JsonDocument.Parse(server.Requests[3].Body!).RootElement.GetProperty("subscribers").GetRawText());
    }
}
