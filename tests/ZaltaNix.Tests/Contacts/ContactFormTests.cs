using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;
using ZaltaNix.Tests.Services2;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Tests.Contacts;

/// <summary>The contact form EditContactDialog saves through, as App builds it.</summary>
public sealed class ContactFormTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    private UserContactFormViewModel Form(ScriptedServer server)
    {
        var settings = FakeSettings.Create(new() { ["UserId"] = 5, ["TeamId"] = 7 });
        var api = server.Api();
        return new UserContactFormViewModel(
            new UserContactDataService(api, settings, _db.Factory, NullLogger<UserContactDataService>.Instance),
            new TeamCapabilitiesService(_db.Factory, settings, NullLogger<TeamCapabilitiesService>.Instance),
            NullLogger<UserContactFormViewModel>.Instance,
            new ContactSalutationService(api, settings, _db.Factory, NullLogger<ContactSalutationService>.Instance));
    }

    [Fact]
    public async Task NewContact_IsPostedAndStored_ThenAnEditIsPutAndStored()
    {
        var server = ScriptedServer.Json(
            """{"id":41,"user_id":5,"team_id":7,"status":"Active","greeting_type":"Formal","salutation":"Dr.","first_name":"Ann","last_name":"Lee","email":"ann@acme.test"}""",
            """{"id":41,"user_id":5,"team_id":7,"status":"Active","greeting_type":"Formal","salutation":"Dr.","first_name":"Ann","last_name":"Lee-Park","email":"ann@acme.test"}""");
        var create = Form(server);
        await create.InitializeAsync(null);
        (create.FirstName, create.LastName, create.Email) = ("Ann", "Lee", " Ann@Acme.test ");

        Assert.True(await create.SaveContactAsync(), create.ApiError);

        var edit = Form(server);
        await edit.InitializeAsync(create.SavedContact);
        Assert.True(edit.IsEdit);
        edit.LastName = "Lee-Park";
        Assert.True(await edit.SaveContactAsync(), edit.ApiError);

        Assert.Equal([("/api/user-contacts", "POST"), ("/api/user/user-contacts/41", "PUT")],
            server.Requests.Select(r => (r.PathAndQuery, r.Method.Method)));
        var posted = JsonDocument.Parse(server.Requests[0].Body!).RootElement;
        Assert.Equal(("ann@acme.test", "Formal"), (posted.GetProperty("email").GetString(), posted.GetProperty("greeting_type").GetString()));
        Assert.Equal("Lee-Park", JsonDocument.Parse(server.Requests[1].Body!).RootElement.GetProperty("last_name").GetString());
        await using var db = _db.NewContext();
        var row = Assert.Single(db.UserContacts);
        Assert.Equal((41, "Lee-Park"), (row.Id, row.LastName));
    }

    [Fact]
    public async Task MissingFirstName_SendsNothing_AndSaysSo()
    {
        var server = ScriptedServer.Json("{}");
        var form = Form(server);
        await form.InitializeAsync(null);
        (form.LastName, form.Email) = ("Lee", "ann@acme.test");

        Assert.False(await form.SaveContactAsync());

        Assert.Equal(("First name is required.", true), (form.ApiError, form.HasApiError));
        Assert.Empty(server.Requests);
    }
}
