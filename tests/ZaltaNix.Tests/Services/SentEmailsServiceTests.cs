/*
 * Tests SentEmailsService and SentEmailFilters against a ScriptedServer: each test scripts the
 * JSON replies, calls the service, then checks the recorded request path, query or body next to
 * what the service parsed. Replies are handed out in order, so a test that makes two calls gets
 * the first body for its first call and the second body for its second.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Models.SentEmails;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

public class SentEmailsServiceTests
{
    /// <summary>
    /// The scripted API client and a null logger are real; the second and third constructor
    /// arguments are passed as null.
    /// </summary>
    private static SentEmailsService Service(ScriptedServer server)
        => new(server.Api(), null!, null!, NullLogger<SentEmailsService>.Instance);

    [Fact]
    public async Task ContactHistory_AsksForThatContactsMessagesByPage_AndReadsRowsCursorAndTotal()
    {
        var server = ScriptedServer.Json("""
            {"data":[{"id":41,"subject":"Hello"},{"id":40,"subject":"Intro"}],"meta":{"cursor":{"next":"c2"},"pagination":{"total":3}}}
            """);

        // ForContact(7, 3) is read back below as user_contact_id 7 and sender_id 3, with cursor c1
        // and 25 per page.
        var page = await Service(server).SearchAsync(SentEmailFilters.ForContact(7, 3), "c1", 25);

        var (path, body, _) = Assert.Single(server.Requests);
        Assert.Equal("/api/mailgun/messages/search", path);
        var request = JsonDocument.Parse(body!).RootElement;
        Assert.Equal((3, 7, "c1", 25), (request.GetProperty("sender_id").GetInt32(), request.GetProperty("user_contact_id").GetInt32(),
            request.GetProperty("cursor").GetString(), request.GetProperty("per_page").GetInt32()));
        // A contact filter leaves campaign_id out of the body entirely rather than sending it as
        // null.
        Assert.False(request.TryGetProperty("campaign_id", out _));
        Assert.Equal([41, 40], page.Data.Select(m => m.Id));
        Assert.Equal(("c2", 3), (page.NextCursor, page.Total));
    }

    [Fact]
    public void DateFilters_AreSentAsGregorianDates_UnderAThaiCulture()
    {
        var previous = CultureInfo.CurrentCulture;
        // Thai culture defaults to the Buddhist calendar, where 2025 is 2568, so this shows the
        // dates are written in the Gregorian calendar whatever the current culture is.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            var request = new SentEmailFilters { StartDate = new DateOnly(2025, 3, 4), EndDate = new DateOnly(2025, 3, 9) }.ToSearchRequest(null);
            Assert.Equal(("2025-03-04", "2025-03-09"), (request.StartAt, request.EndAt));
        }
        finally
        {
            // Restored in finally so a failing assertion does not leave the Thai culture on the
            // thread for later tests.
            CultureInfo.CurrentCulture = previous;
        }
    }

    [Fact]
    public async Task Message_IsReadFromTheDataEnvelopeOrBare()
    {
        var server = ScriptedServer.Json("""{"data":{"id":5,"subject":"Wrapped"}}""", """{"id":6,"subject":"Bare"}""");
        var service = Service(server);

        var wrapped = await service.GetMessageAsync(5);
        var bare = await service.GetMessageAsync(6);

        Assert.Equal((5, "Wrapped", 6, "Bare"), (wrapped.Id, wrapped.Subject, bare.Id, bare.Subject));
    }

    [Fact]
    public async Task DeliveryHistory_FollowsTheCursorToTheEnd_NewestFirst()
    {
        var server = ScriptedServer.Json(
            """{"data":[{"id":1,"event":"accepted","event_timestamp":100}],"meta":{"cursor":{"next":"n1"}}}""",
            """{"data":[{"id":2,"event":"opened","event_timestamp":300},{"id":3,"event":"delivered","event_timestamp":200}],"meta":{"cursor":{"next":null}}}""");

        var events = await Service(server).GetHistoryAsync(9);

        // Events from both pages are merged and sorted by event_timestamp descending: 300 (id 2),
        // 200 (id 3), then 100 (id 1) from the first page.
        Assert.Equal([2, 3, 1], events.Select(e => e.Id));
        Assert.Equal(2, server.Requests.Count);
        // The second request passes the n1 cursor from the first page, and the null next cursor on
        // the second page ends the paging.
        Assert.Contains("mailgun_message_id=9", server.Requests[0].PathAndQuery);
        Assert.Contains("cursor=n1", server.Requests[1].PathAndQuery);
    }
}
