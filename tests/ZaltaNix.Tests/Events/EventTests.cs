/*
 * Drives the congress features end to end against a temporary database and a ScriptedServer. The
 * server answers requests with its scripted replies in the order they are made and records each
 * request's path, method and body. The tests build the real services and view models with null
 * loggers. They assert both the exact requests sent and the rows left in the database afterwards.
 */
using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Tests.Events;

/// <summary>
/// Congresses: events and attendees synced, a lead added and edited, a form response cached for
/// its event, and a provider badge scan, through the app's services against a scripted server.
/// </summary>
public sealed class EventTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of this class for each test and disposes it afterwards, so each
    /// test starts on an empty database of its own.
    /// </summary>
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    /// <summary>
    /// The event service and its SearchService share the test database's factory, so rows the
    /// service writes can be read back through _db.NewContext().
    /// </summary>
    private EventDataService Events(ScriptedServer server) => new(server.Api(), _db.Factory,
        NullLogger<EventDataService>.Instance, new SearchService(_db.Factory, NullLogger<SearchService>.Instance));

    [Fact]
    public async Task Sync_FollowsTheEventCursor_ThenStoresTheAttendeesOfCurrentEvents()
    {
        // The replies are used in request order. The first event page names cursor c2, the second
        // ends the cursor with null, and the third lists one attendee of event 2. Only event 2
        // ends after today, so only its attendees are fetched.
        var server = ScriptedServer.Json(
            """{"data":[{"id":1,"name":"Past","start_at":"2020-01-01T00:00:00Z","end_at":"2020-01-02T00:00:00Z"}],"meta":{"cursor":{"next":"c2"}}}""",
            """{"data":[{"id":2,"name":"Coming","start_at":"2099-01-01T00:00:00Z","end_at":"2099-01-02T00:00:00Z","form_id":9}],"meta":{"cursor":{"next":null}}}""",
            """{"data":[{"id":"a1","event_id":2,"first_name":"Ana","crm_object":{"Id":"003"}}]}""");

        await Events(server).SyncEventsWithCurrentAttendeesAsync();

        // The cursor page repeats per_page=500 and adds the cursor. Event 1, which is already
        // over, gets no attendee request.
        Assert.Equal(["/api/app/leadretrieval/events?per_page=500", "/api/app/leadretrieval/events?per_page=500&cursor=c2",
            "/api/leadretrieval/events/2/attendees?per_page=500"], server.Requests.Select(r => r.PathAndQuery));
        await using var db = _db.NewContext();
        // Each stored event's attendee count follows the attendees stored for it, so event 1 has 0
        // and event 2 has 1.
        Assert.Equal([(1, 0), (2, 1)], db.Events.OrderBy(e => e.Id).AsEnumerable().Select(e => (e.Id, e.AttendeeCount)));
        var attendee = Assert.Single(db.Attendees);
        // The crm_object field is stored as its raw JSON text, not as parsed fields.
        Assert.Equal(("a1", 2, "Ana", """{"Id":"003"}"""), (attendee.Id, attendee.EventId, attendee.FirstName, attendee.CrmObject));
    }

    [Fact]
    public void FormDefinition_TakesPlainStringAndObjectChoices_WithTheirValuesAndTexts()
    {
        var form = FormData.FromJson(9, "Qualify", """
            {"pages":[{"name":"p1","elements":[
              {"type":"radiogroup","name":"plain","choices":["Yes","No"]},
              {"type":"checkbox","name":"objects","choices":[{"value":"a","text":"Alpha"},{"value":"b"}]},
              {"type":"matrix","name":"grid","columns":["Low","High"],"rows":["Price"]}]}]}
            """);

        var questions = Assert.Single(form!.Pages).Questions;
        // A plain string choice becomes a choice whose value and text are both that string.
        Assert.Equal([new FormChoiceData("Yes", "Yes"), new FormChoiceData("No", "No")],
            Assert.IsType<FormQuestionConfiguration.Choices>(questions[0].Configuration).Items);
        // An object choice without "text" takes its value as its text, so {"value":"b"} gives
        // ("b","b").
        Assert.Equal([new FormChoiceData("a", "Alpha"), new FormChoiceData("b", "b")],
            Assert.IsType<FormQuestionConfiguration.Choices>(questions[1].Configuration).Items);
        // Matrix columns stay plain strings, while each row becomes a choice with the same value
        // and text.
        var grid = Assert.IsType<FormQuestionConfiguration.Matrix>(questions[2].Configuration);
        Assert.Equal(["Low", "High"], grid.Columns);
        Assert.Equal([new FormChoiceData("Price", "Price")], grid.Rows);
    }

    [Fact]
    public void FormAnswers_QuotedValueWithAnOperatorWordMatches_AndAClearedGridCellLeavesNoAnswer()
    {
        var answers = new FormAnswers([new FormQuestionData { Name = "q" }, new FormQuestionData { Name = "grid", Type = FormQuestionType.Matrixdropdown }]);
        answers.SetString("q", "cats and dogs");
        // The quoted value contains the word "and", and it must compare as one literal rather than
        // split the expression.
        Assert.True(VisibleIfEvaluator.Evaluate("{q} == 'cats and dogs'", answers));

        answers.SetMatrixDropdownCell("grid", "Price", "Level", "High");
        // Setting the one filled cell back to the empty string removes it, so the grid counts as
        // unanswered again.
        answers.SetMatrixDropdownCell("grid", "Price", "Level", "");
        Assert.False(answers.HasAnswer("grid"));
    }

    [Fact]
    public async Task FormSubmit_CachesTheResponseUnderItsEvent_WhereTheSummaryReadsIt()
    {
        var form = FormData.FromJson(9, "Qualify", """{"pages":[{"name":"p1","elements":[{"type":"text","name":"interest"}]}]}""")!;
        var server = ScriptedServer.Json("""{"id":77}""");
        // EventId is set so the cached response is filed under event 2, which is where the summary
        // looks for it.
        var vm = new FormViewModel(form, "a1", server.Api(), _db.Factory, NullLogger<FormViewModel>.Instance) { EventId = 2 };
        vm.Answers.SetString("interest", "High");

        await vm.SubmitAsync();

        Assert.True(vm.IsSubmissionSuccessful);
        Assert.Equal(("/api/app/forms/9/responses", HttpMethod.Post), (server.Requests[0].PathAndQuery, server.Requests[0].Method));
        Assert.Contains("\"attendee_id\":\"a1\"", server.Requests[0].Body);
        await using var db = _db.NewContext();
        // Exactly one cached row must match this event and form pair.
        var stored = Assert.Single(db.FormResponses.Where(r => r.EventId == 2 && r.FormId == 9));
        Assert.Equal("a1", stored.AttendeeId);
        Assert.Contains("High", stored.Responses);
    }

    [Fact]
    public async Task SubmitWhileThePartialSaveIsInFlight_PatchesTheRowThatSaveCreated()
    {
        var form = FormData.FromJson(9, "Qualify", """{"pages":[{"name":"p1","elements":[{"type":"text","name":"interest"}]}]}""")!;
        var held = new TaskCompletionSource();
        // The two replies are the POST that creates the response with id 77 and the later PATCH.
        var server = ScriptedServer.Json("""{"id":77}""", "{}");
        // Hold keeps the server from answering until held completes, so the partial save started
        // by NextPage is still waiting when SubmitAsync runs.
        server.Hold = held.Task;
        var vm = new FormViewModel(form, "a1", server.Api(), _db.Factory, NullLogger<FormViewModel>.Instance);
        vm.Answers.SetString("interest", "High");

        vm.NextPage();
        var submit = vm.SubmitAsync();
        held.SetResult();
        await submit;

        // Submit must wait for the partial save and then PATCH response 77, the id it returned,
        // rather than POST a second response.
        Assert.Equal([("/api/app/forms/9/responses", HttpMethod.Post), ("/api/app/forms/responses/77", HttpMethod.Patch)],
            server.Requests.Select(r => (r.PathAndQuery, r.Method)));
    }

    /// <summary>
    /// Seeds event 2 and turns on the CRM push. The object type " Lead " is padded and capitalised
    /// to show that the form trims and lowercases it.
    /// </summary>
    private async Task<AttendeeFormViewModel> LeadForm(ScriptedServer server)
    {
        await using (var db = _db.NewContext())
        {
            db.Events.Add(new EventEntity { Id = 2, Name = "Coming", Slug = "coming", Status = "Active" });
            await db.SaveChangesAsync();
        }
        var settings = FakeSettings.Create(new() { ["CrmEnabled"] = true, ["pref_attendee_send_to_crm"] = true, ["pref_attendee_crm_object_type"] = " Lead " });
        var scanner = new ContactScannerService(server.Api(), _db.Factory, settings, NullLogger<ContactScannerService>.Instance);
        var vm = new AttendeeFormViewModel(Events(server), scanner, settings, NullLogger<AttendeeFormViewModel>.Instance);
        await using var read = _db.NewContext();
        vm.Initialize(read.Events.Single(), showCrm: true, crmProviderName: "Salesforce");
        return vm;
    }

    [Fact]
    public async Task NewLead_IsPosted_ThenEdited_WithTheCrmPushFields()
    {
        var server = ScriptedServer.Json(
            """{"id":"a9","event_id":2,"first_name":"Ana","email":"ana@x.test","crm_object_type":"lead"}""",
            """{"id":"a9","event_id":2,"first_name":"Ana","email":"ana@x.test","company":"Acme","crm_object_type":"lead"}""");
        var vm = await LeadForm(server);
        vm.FirstName = " Ana ";
        vm.Email = "Ana@X.test";

        var created = await vm.SaveAsync();
        // AdoptSaved takes on the server's id a9, so the next save is a PUT to that attendee
        // instead of another POST.
        vm.AdoptSaved(created!);
        vm.Company = "Acme";
        var edited = await vm.SaveAsync();

        Assert.Equal([("/api/leadretrieval/events/2/attendees", HttpMethod.Post), ("/api/leadretrieval/attendees/a9", HttpMethod.Put)],
            server.Requests.Select(r => (r.PathAndQuery, r.Method)));
        Assert.Equal("""{"first_name":"Ana","email":"ana@x.test","send_to_crm":true,"crm_object_type":"lead"}""", server.Requests[0].Body);
        Assert.Equal("""{"first_name":"Ana","email":"ana@x.test","company":"Acme","send_to_crm":true,"crm_object_type":"lead"}""", server.Requests[1].Body);
        Assert.Equal("Acme", edited!.Company);
        await using var db = _db.NewContext();
        // The create counted the attendee once, and the edit leaves the count at 1.
        Assert.Equal(1, db.Events.Single().AttendeeCount);
        Assert.Equal("Acme", db.Attendees.Single().Company);
    }

    [Fact]
    public async Task Lead_WithoutNameOrEmail_IsNotSent_AndARejectedSave_ShowsTheRetryMessage()
    {
        // Every request this server receives gets a 500 reply.
        var server = new ScriptedServer((HttpStatusCode.InternalServerError, "{}"));
        var vm = await LeadForm(server);
        vm.Company = "Acme";

        // With neither a name nor an email the lead is refused before any request, so no error
        // message is set yet.
        Assert.Null(await vm.SaveAsync());
        Assert.Empty(server.Requests);

        vm.LastName = "Lopez";
        // A last name is enough to send, and the 500 reply gives null plus the retry message.
        Assert.Null(await vm.SaveAsync());
        Assert.Equal("Failed to save. Please check your connection and try again.", vm.ErrorMessage);
    }

    [Fact]
    public async Task ProviderBadge_IsAccepted_OrRejectedWithTheServersValidationMessage()
    {
        // The first badge scan is answered with an attendee and the second with a 422 carrying a
        // validation message.
        var server = new ScriptedServer(
            (HttpStatusCode.OK, """{"id":"b1","event_id":2,"last_name":"Lopez","badge_id":"X1"}"""),
            (HttpStatusCode.UnprocessableEntity, """{"message":"Last name does not match the badge."}"""));
        var settings = FakeSettings.Create(new());
        var capture = new LeadCaptureOrchestrator(server.Api(),
            new ContactScannerService(server.Api(), _db.Factory, settings, NullLogger<ContactScannerService>.Instance), settings);

        // The badge data " X1 " is sent trimmed, as the body assertion below shows.
        var accepted = await capture.SubmitProviderBadgeAsync(2, " X1 ", "L", "Lopez");
        var rejected = await capture.SubmitProviderBadgeAsync(2, "X1", "M", "Moreno");

        Assert.Equal("b1", Assert.IsType<ProviderScanResult.Success>(accepted).Attendee.Id);
        // The 422 message is passed through unchanged as the ValidationFailed result's Message.
        Assert.Equal("Last name does not match the badge.", Assert.IsType<ProviderScanResult.ValidationFailed>(rejected).Message);
        Assert.Equal("/api/leadretrieval/events/2/scan", server.Requests[0].PathAndQuery);
        Assert.Equal("""{"badge_data":"X1","check":"L","last_name":"Lopez"}""", server.Requests[0].Body);
    }
}
