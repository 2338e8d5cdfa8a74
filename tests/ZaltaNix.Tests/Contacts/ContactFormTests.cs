/*
 * Drives UserContactFormViewModel as the edit dialog uses it, wired to a scripted server and a
 * temporary database, along with the contacts list view model that reacts to it. Form builds a new
 * view model for each step and can share one UserContactDataService, so a test can subscribe to
 * its ContactUpdated event. Creating sends a POST, editing a PUT to the user path with the id, and
 * deleting a DELETE, and in each case the local row follows the server reply. A failed validation
 * stops before any request is sent.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Tests.Contacts;

/// <summary>The contact form EditContactDialog saves through, as App builds it.</summary>
public sealed class ContactFormTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    /// <summary>
    /// User 5 and team 7 match the user_id and team_id in the scripted replies.
    /// </summary>
    private readonly ISettingsService _settings = FakeSettings.Create(new() { ["UserId"] = 5, ["TeamId"] = 7 });

    private UserContactFormViewModel Form(ScriptedServer server, UserContactDataService? contacts = null)
    {
        var api = server.Api();
        // Without a shared data service a new one is built over the same API client, so its events
        // are not seen by the test.
        return new UserContactFormViewModel(
            contacts ?? new UserContactDataService(api, _settings, _db.Factory, NullLogger<UserContactDataService>.Instance),
            new TeamCapabilitiesService(_db.Factory, _settings, NullLogger<TeamCapabilitiesService>.Instance),
            NullLogger<UserContactFormViewModel>.Instance,
            new ContactSalutationService(api, _settings, _db.Factory, NullLogger<ContactSalutationService>.Instance));
    }

    [Fact]
    public async Task NewContact_IsPostedAndStored_ThenAnEditIsPutAndStored()
    {
        var server = ScriptedServer.Json(
            """{"id":41,"user_id":5,"team_id":7,"status":"Active","greeting_type":"Formal","salutation":"Dr.","first_name":"Ann","last_name":"Lee","email":"ann@acme.test"}""",
            """{"id":41,"user_id":5,"team_id":7,"status":"Active","greeting_type":"Formal","salutation":"Dr.","first_name":"Ann","last_name":"Lee-Park","email":"ann@acme.test"}""");
        var create = Form(server);
        // Null puts the form in new-contact mode.
        await create.InitializeAsync(null);
        (create.FirstName, create.LastName, create.Email) = ("Ann", "Lee", " Ann@Acme.test ");

        // ApiError is the failure message if the save fails.
        Assert.True(await create.SaveContactAsync(), create.ApiError);

        var edit = Form(server);
        // Passing the saved contact switches the form to edit mode.
        await edit.InitializeAsync(create.SavedContact);
        Assert.True(edit.IsEdit);
        edit.LastName = "Lee-Park";
        Assert.True(await edit.SaveContactAsync(), edit.ApiError);

        Assert.Equal([("/api/user-contacts", "POST"), ("/api/user/user-contacts/41", "PUT")],
            server.Requests.Select(r => (r.PathAndQuery, r.Method.Method)));
        var posted = JsonDocument.Parse(server.Requests[0].Body!).RootElement;
        // The email is trimmed and lower-cased before posting, and greeting_type is Formal
        // although the test never sets it.
        Assert.Equal(("ann@acme.test", "Formal"), (posted.GetProperty("email").GetString(), posted.GetProperty("greeting_type").GetString()));
        Assert.Equal("Lee-Park", JsonDocument.Parse(server.Requests[1].Body!).RootElement.GetProperty("last_name").GetString());
        await using var db = _db.NewContext();
        var row = Assert.Single(db.UserContacts);
        // Still one row, with id 41 and the new surname: the edit replaced the stored row rather
        // than adding a second.
        Assert.Equal((41, "Lee-Park"), (row.Id, row.LastName));
    }

    [Fact]
    public async Task MissingFirstName_SendsNothing_AndSaysSo()
    {
        // This reply is never used, because no request goes out.
        var server = ScriptedServer.Json("{}");
        var form = Form(server);
        await form.InitializeAsync(null);
        (form.LastName, form.Email) = ("Lee", "ann@acme.test");

        Assert.False(await form.SaveContactAsync());

        // The first name is checked before sending, and HasApiError follows ApiError.
        Assert.Equal(("First name is required.", true), (form.ApiError, form.HasApiError));
        Assert.Empty(server.Requests);
    }

    [Fact]
    public async Task FirstContact_LeavesTheEmptyList_ThenDeleteSendsDelete_DropsTheRow_AndRaisesContactUpdated()
    {
        // The empty second body answers the DELETE.
        var server = ScriptedServer.Json(
            """{"id":41,"user_id":5,"team_id":7,"status":"Active","first_name":"Ann","last_name":"Lee","email":"ann@acme.test"}""", "");
        var contacts = new UserContactDataService(server.Api(), _settings, _db.Factory, NullLogger<UserContactDataService>.Instance);
        var offline = new FixedConnectivity(false);
        var list = new ContactsViewModel(contacts,
            new UserContactDownloader(server.Api(), _settings, _db.Factory, NullLogger<UserContactDownloader>.Instance, new SearchService(_db.Factory, NullLogger<SearchService>.Instance)),
            _settings, new TeamCapabilitiesService(_db.Factory, _settings, NullLogger<TeamCapabilitiesService>.Instance), offline,
            new EmailListDataService(server.Api(), _db.Factory, offline, NullLogger<EmailListDataService>.Instance),
            new UserContactSearchFilterService(server.Api(), _settings, _db.Factory, NullLogger<UserContactSearchFilterService>.Instance), null!, null!,
            new UserContactCrmSyncService(server.Api<IUserContactCrmSyncApi>(), _db.Factory, _settings, NullLogger<UserContactCrmSyncService>.Instance),
            NullLogger<ContactsViewModel>.Instance);
        List<int> updated = [];
        // Collects every id raised by the shared data service.
        contacts.ContactUpdated += (_, id) => updated.Add(id);
        await list.InitializeAsync();
        // The database is empty, so the list starts in its empty state.
        Assert.True(list.ShowEmptyState);

        var create = Form(server, contacts);
        await create.InitializeAsync(null);
        (create.FirstName, create.LastName, create.Email) = ("Ann", "Lee", "ann@acme.test");
        Assert.True(await create.SaveContactAsync(), create.ApiError);
        // ContactsPage answers ContactUpdated with this search.
        await list.SearchContactsCommand.ExecuteAsync(null);
        // The search finds the new row, so the count is 1 and the list replaces the empty state.
        Assert.Equal((1, true), (list.TotalContactsCount, list.ShowContactList));

        var edit = Form(server, contacts);
        await edit.InitializeAsync(create.SavedContact);
        // The same shared data service carries the delete.
        Assert.True(await edit.DeleteContactAsync(), edit.ApiError);

        Assert.Equal(("/api/user/user-contacts/41", HttpMethod.Delete), (server.Requests[^1].PathAndQuery, server.Requests[^1].Method));
        // One event from the create and one from the delete, both for id 41.
        Assert.Equal([41, 41], updated);
        await using var db = _db.NewContext();
        // Deleting also removed the local row.
        Assert.Empty(db.UserContacts);
    }
}
