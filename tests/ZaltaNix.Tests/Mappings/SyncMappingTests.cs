/*
 * Deserializes sample server JSON with the API's serializer options and checks the helpers that
 * turn each reply into a stored entity. It also covers the batch-result lookup for queued
 * presentation searches and the proxy host allowlist. Each case reads one JSON literal, maps it,
 * and compares a tuple of the mapped fields, so a mismatch shows every field together.
 */
using System.Text.Json;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using ZaltaNix.Serialization;

namespace ZaltaNix.Tests.Mappings;

/// <summary>Server replies read with the API's JSON options and mapped onto the stored rows the syncs write.</summary>
public class SyncMappingTests
{
    /// <summary>
    /// The null-forgiving operator is fine here because every literal passed in is a JSON object,
    /// and an object never deserializes to null.
    /// </summary>
    private static T Read<T>(string json) => JsonSerializer.Deserialize<T>(json, ApiJsonOptions.Create())!;

    [Fact]
    public void SyncResponses_MapOntoStoredRows()
    {
        // The uuid arrives as an array holding one object, and the entity takes that entry's
        // string. The new row gets Active status and counts its single attendee.
        var evt = Read<EventResponse>("""{"id":4,"uuid":[{"uuid":"0f8fad5b-d9cb-469f-a165-70867728950e"}],"name":"Expo","team_id":2,"attendees":[{"id":"a"}]}""");
        var stored = evt.ToEntity();
        Assert.Equal(("0f8fad5b-d9cb-469f-a165-70867728950e", "Expo", "Active", 1), (stored.Uuid, stored.Name, stored.Status, stored.AttendeeCount));
        var created = stored.CreatedAt;
        // A later reply with no uuid and no attendees, applied to the same row, changes the name
        // but keeps the attendee count of 1 and the original CreatedAt.
        Read<EventResponse>("""{"id":4,"name":"Expo 2"}""").ApplyTo(stored);
        Assert.Equal(("Expo 2", 1, created), (stored.Name, stored.AttendeeCount, stored.CreatedAt));

        // The nested-set bounds _lft and _rgt land in Lft and Rgt. This reply, which carries
        // user_id 5, maps to a user-managed folder, and the missing description becomes an empty
        // string.
        var folder = Read<FolderResponse>("""{"id":9,"name":"Decks","_lft":3,"_rgt":8,"user_id":5}""").ToEntity();
        Assert.Equal((3, 8, true, ""), (folder.Lft, folder.Rgt, folder.IsUserManaged, folder.Description));

        // First and last name are joined with a space into DisplayName, and a set unsubscribed_at
        // yields the Unsubscribed caption.
        var subscriber = Read<MailcoachSubscriberResponse>("""{"id":1,"email":"a@b.c","first_name":"Ada","last_name":"Berg","email_list_id":6,"unsubscribed_at":"2024-03-05T10:00:00Z"}""").ToEntity();
        Assert.Equal(("Ada Berg", 6, "Unsubscribed"), (subscriber.DisplayName, subscriber.EmailListId, subscriber.ContactStatusCaption));

        // The argument 5 becomes UserContactId, the nested list's id 12 becomes EmailListId, and
        // the row's own id 77 becomes SubscriberId.
        var membership = Read<ContactEmailListRow>("""{"id":77,"email_list":{"id":12,"name":"News"}}""").ToEntity(5);
        Assert.Equal((5, 12, 77, "News"), (membership.UserContactId, membership.EmailListId, membership.SubscriberId, membership.ListName));

        // A message without a server id gets the same key on every sync, so a resync adds no duplicate.
        const string message = """{"content":"Hi","sender":"Ada","is_from_me":true,"sent_at":"2024-03-05T10:00:00Z"}""";
        var first = Read<SinchMessageResponse>(message);
        Assert.Equal(first.ResolvePersistableId(8), Read<SinchMessageResponse>(message).ResolvePersistableId(8));
        SinchMessageEntity row = first.ToEntity(8);
        // The stored row's Id is the same resolved id, and the message content maps to Text.
        Assert.Equal((first.ResolvePersistableId(8), "Hi", true), (row.Id, row.Text, row.IsFromMe));
        // When the reply carries its own id, that id is used as it stands.
        Assert.Equal("m-1", Read<SinchMessageResponse>("""{"id":"m-1"}""").ResolvePersistableId(8));
    }

    [Fact]
    public void SearchBatchResult_MatchesRowByUuid_ElseByBatchOutcome()
    {
        // Results identify rows by uuid and arrive in a different order from the caller's indexes;
        // a duplicate status for uuid a counts as success.
        var listed = Read<PresentationSearchBatchResponse>("""{"rejected":1,"results":[{"uuid":"b","status":"rejected","error":"invalid_query"},{"uuid":"a","status":"duplicate"}]}""");
        Assert.True(PresentationSearchBatchResponse.ResultRow(0, "a", 2, listed).IsOutboxSuccess);
        var rejected = PresentationSearchBatchResponse.ResultRow(1, "b", 2, listed);
        // invalid_query is treated as a permanent rejection, while search_event_missing is not.
        Assert.True(rejected.IsRejected && PresentationSearchBatchResponse.IsPermanentRejectError(rejected.Error));
        Assert.False(PresentationSearchBatchResponse.IsPermanentRejectError("search_event_missing"));

        // Counts only: a clean batch is accepted, a batch with rejects cannot say which row failed.
        Assert.True(PresentationSearchBatchResponse.ResultRow(0, "a", 1, new() { Created = 1 }).IsOutboxSuccess);
        // With counts only and one reject in a two-row batch, the row is neither a success nor a
        // rejection, so its outcome stays undecided.
        var unknown = PresentationSearchBatchResponse.ResultRow(0, "a", 2, new() { Created = 1, Rejected = 1 });
        Assert.False(unknown.IsOutboxSuccess || unknown.IsRejected);
    }

    [Fact]
    public void ProxyAllowlist_RefusesThisMachineAndTheLocalNetwork()
    {
        Assert.True(HttpProxyHostAllowlist.IsAllowed("https://api.example.com/v1"));
        Assert.True(HttpProxyHostAllowlist.IsAllowed("http://8.8.8.8/"));
        // Loopback names, private IPv4 addresses, an IPv4-mapped IPv6 private address and a string
        // with no scheme are all refused. The url is passed as the assertion message, so a failure
        // names the case.
        foreach (var url in new[] { "http://localhost:5000/", "http://192.168.1.1/", "http://[::ffff:10.0.0.1]/", "api.example.com" })
            Assert.False(HttpProxyHostAllowlist.IsAllowed(url), url);
    }
}
