/*
 * Drives MessagingService against a scripted server backed by a temporary database. The server
 * answers three requests: the conversation list, the sent message and the rendered template. The
 * conversation and its messages are then read back from the local store. This checks both the
 * requests that went out and what the sync and the send cached.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Messaging;

/// <summary>Text messages: conversations synced, a reply sent and a template rendered, through MessagingService.</summary>
public sealed class MessagingServiceTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task Conversations_AreSynced_AMessageIsSentAndCached_AndATemplateRendered()
    {
        // The three replies are listed in the order the calls below make their requests, which is
        // why Requests[1] and Requests[2] are the send and the render.
        var server = ScriptedServer.Json(
            """[{"id":3,"sinch_contact_id":11,"contact_name":"Dr. Ana","last_message_at":"2026-01-01T10:00:00Z","unread_count":2},{"id":4,"contact_name":"Bo","last_message_at":"2026-02-01T10:00:00Z"}]""",
            """{"id":901,"content":"See you at 3","is_from_me":true,"sent_at":"2026-02-02T09:00:00Z"}""",
            """{"content":"Hello Dr. Ana, here is the deck."}""");
        var service = new MessagingService(server.Api(), _db.Factory, NullLogger<MessagingService>.Instance);

        var (synced, conversations) = await service.SyncConversationsAsync();
        var sent = await service.SendMessageAsync(3, "See you at 3", templateId: 8);
        var rendered = await service.RenderTemplateAsync(8, 11, presentationId: 21);

        Assert.True(synced);
        // Conversation 4 has the later last_message_at, so the list comes back newest first as [4,
        // 3].
        Assert.Equal([4, 3], conversations.Select(c => c.Id));
        // The server's numeric id 901 is kept as the string "901".
        Assert.Equal(("901", true), (sent!.Id, sent.IsFromMe));
        // templateId 8 travels in the body as sinch_template_id, next to the content.
        Assert.Equal(("/api/sinch/conversations/3/messages", """{"content":"See you at 3","sinch_template_id":8}"""),
            (server.Requests[1].PathAndQuery, server.Requests[1].Body));
        Assert.Equal(("/api/sinch/templates/8/render", """{"sinch_contact_id":11,"presentation_id":21}"""),
            (server.Requests[2].PathAndQuery, server.Requests[2].Body));
        Assert.Equal("Hello Dr. Ana, here is the deck.", rendered);
        // The sent message is stored locally under conversation 3 and becomes that conversation's
        // last message.
        Assert.Equal("See you at 3", Assert.Single(await service.GetMessagesAsync(3)).Text);
        Assert.Equal("See you at 3", (await service.GetConversationAsync(3))!.LastMessageContent);
    }
}
