/*
 * Runs AuthenticationService and LoginViewModel over a fresh database, a settings dictionary and a
 * ScriptedServer, then reads back the stored settings, user rows and requests.
 * WhenStartupSessionChecked is shown to complete with true only once a session is stored, and to
 * be reset by sign-out. The last test builds the API client through the app's own registration to
 * show its base address follows the setting after the client is built.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Refit;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Tests.Start;

/// <summary>Signing in and out through AuthenticationService and LoginViewModel, and where the API client sends its requests.</summary>
[Collection(nameof(ZaltaNixPaths))]
public sealed class SignInTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private readonly TempDb _db = new();
    /// <summary>
    /// Shared by every FakeSettings made in a test, so what the service writes the assertions can
    /// read, and the view model sees what the service stored.
    /// </summary>
    private readonly Dictionary<string, object?> _settings = new();

    /// <summary>
    /// The ZaltaNixPaths collection keeps this class from running alongside other tests that
    /// repoint the data root.
    /// </summary>
    public SignInTests() => ZaltaNixPaths.Configure(_root, force: true);

    public void Dispose()
    {
        _db.Dispose();
        Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public async Task PasswordSignIn_StoresTheSessionAndUser_AndConfirmsTheStartupCheck()
    {
        var auth = Auth(ScriptedServer.Json("""{"id":7,"api_token":"tok","current_team_id":3,"email":"ada@x.test","name":"Ada"}"""));

        // The single scripted reply answers the login call with the user, token and current team.
        await auth.LoginAsync("ada@x.test", "pw");

        Assert.Equal(("tok", 7, 3), (_settings["ApiToken"], _settings["UserId"], _settings["TeamId"]));
        using var db = _db.NewContext();
        var user = Assert.Single(db.Users);
        Assert.Equal((7, 3, "ada@x.test"), (user.Id, user.TeamId, user.Email));
        // Awaiting the task gives true here; were it still open, the await would not return.
        Assert.True(await auth.WhenStartupSessionChecked);
    }

    [Fact]
    public async Task PasswordSignIn_ReplyWithoutToken_StoresNothing_AndLeavesTheCheckOpen()
    {
        // The reply has an id and team but no api_token, which the service treats as a failed
        // sign-in.
        var auth = Auth(ScriptedServer.Json("""{"id":7,"current_team_id":3}"""));

        await auth.LoginAsync("ada@x.test", "pw");

        Assert.Empty(_settings);
        using var db = _db.NewContext();
        Assert.Empty(db.Users);
        // IsCompleted is read rather than awaited, since awaiting an open task would not return.
        Assert.False(auth.WhenStartupSessionChecked.IsCompleted);
    }

    [Fact]
    public async Task SsoSignIn_SavesTheUserAndTeam_AndConfirmsTheStartupCheck()
    {
        // Two replies in order: the one-time code exchange returns the token, then the user call
        // returns the current team.
        var server = ScriptedServer.Json("""{"id":7,"api_token":"tok"}""", """{"id":7,"current_team_id":3,"email":"ada@x.test"}""");
        var auth = Auth(server);
        _settings["HasApiToken"] = true; // the settings stand-in doesn't derive it from ApiToken
        var login = new LoginViewModel(auth, FakeSettings.Create(_settings), server.Api(), new WindowsHelloService(FakeSettings.Create(_settings)));

        await login.CompleteSsoAsync("one-time");

        // The code goes into the path, and include_teams shows up as True, the default text form
        // of a .NET bool.
        Assert.Equal(["/api/login/onetime/one-time", "/api/app/user?include_teams=True"], server.Requests.Select(r => r.PathAndQuery));
        Assert.Equal(("tok", 7, 3), (_settings["ApiToken"], _settings["UserId"], _settings["TeamId"]));
        using var db = _db.NewContext();
        Assert.Equal(3, Assert.Single(db.Users).TeamId);
        Assert.True(await auth.WhenStartupSessionChecked);
    }

    /// <summary>
    /// Sign-out from Settings or the sidebar (SessionSignOut) ends the session through LogoutAsync; SessionSignOut
    /// itself returns the window to login through App, so it is not called here.
    /// </summary>
    [Fact]
    public async Task SignOut_SendsTheLogout_ClearsTheSessionAndToken_AndEmptiesTheTablesAndSearch()
    {
        // The second reply, {}, answers the logout POST.
        var server = ScriptedServer.Json("""{"id":7,"api_token":"tok","current_team_id":3}""", "{}");
        var auth = Auth(server);
        await auth.LoginAsync("ada@x.test", "pw");
        await using (var db = _db.NewContext())
        {
            db.Presentations.Add(new PresentationEntity { Id = 1, Name = "Cardiology" });
            db.UserContacts.Add(new UserContactEntity { Id = 2, Name = "Cardio Ann" });
            // The attendee is saved through the event's Attendees collection, so it is linked to
            // event 4 without setting EventId.
            db.Events.Add(new EventEntity { Id = 4, Name = "Congress", Attendees = [new AttendeeEntity { Id = "a-1", Company = "Cardio Labs" }] });
            await db.SaveChangesAsync();
        }
        var search = new SearchService(_db.Factory, NullLogger<SearchService>.Instance);
        // The attendee index is rebuilt from the seeded rows so the search below shows that
        // sign-out empties it.
        await search.RebuildAttendeeFtsAsync();

        await auth.LogoutAsync();

        // Requests[^1] is the last request made, the logout; the login is the one before it.
        Assert.Equal(("/api/app/logout", "POST"), (server.Requests[^1].PathAndQuery, server.Requests[^1].Method.Method));
        Assert.False(_settings.ContainsKey("ApiToken"));
        // Sign-out resets the startup check: it is neither confirmed nor a completed task.
        Assert.False(auth.IsStartupSessionConfirmed || auth.WhenStartupSessionChecked.IsCompleted);
        var found = await search.SearchAsync("cardio");
        Assert.Equal((0, 0, 0), (found.PresentationTotal, found.ContactTotal, found.AttendeeTotal));
        await using var check = _db.NewContext();
        Assert.Empty(check.Users);
    }

    [Fact]
    public async Task ApiClient_SendsRequestsToTheRegionPickedAfterItWasBuilt()
    {
        var server = ScriptedServer.Json("{}");
        // The client is built while the endpoint setting points at the global region.
        _settings["ApiEndpoint"] = Constants.GetApiEndpoint(Constants.EnvironmentProduction, Constants.RegionGlobal);
        _settings["DefaultTimeout"] = 30;
        var services = new ServiceCollection().AddLogging()
            .AddSingleton(FakeSettings.Create(_settings))
            .AddSingleton<IConnectivityService>(new FixedConnectivity(true))
            .AddTransient<LoggingHandler>().AddTransient<AuthHeaderHandler>().AddTransient<OfflineFailFastHandler>();
        var client = services.AddRefitGeneratedClient<IZaltaNixApi>(AppSetup.ApiSettings);
        AppSetup.AddApiClient(client);
        // The scripted server becomes the primary handler, so requests pass through whatever
        // handlers AddApiClient added before reaching it.
        client.ConfigurePrimaryHttpMessageHandler(() => server);
        var api = services.BuildServiceProvider().GetRequiredService<IZaltaNixApi>();

        // The region is switched to EU only after the client exists, so the host check below shows
        // the endpoint is read when a request is sent.
        _settings["ApiEndpoint"] = Constants.GetApiEndpoint(Constants.EnvironmentProduction, Constants.RegionEu);
        using var reply = await api.GetContactSalutationsAsync();

        Assert.Single(server.Requests);
        // ScriptedServer sets RequestMessage to the request it received, so its host is the one
        // the handlers produced.
        Assert.Equal(new Uri(Constants.ApiBaseUrlProductionEu).Host, reply.RequestMessage!.RequestUri!.Host);
    }

    /// <summary>
    /// Each call builds a service around one context from NewContext, the test's settings
    /// dictionary and a thumbnail prefetcher over the test database; two dependencies are passed as
    /// null.
    /// </summary>
    private AuthenticationService Auth(ScriptedServer server) => new(
        server.Api(), FakeSettings.Create(_settings), _db.NewContext(), null!,
        new ThumbnailPrefetchService(_db.Factory, null!, NullLogger<ThumbnailPrefetchService>.Instance), new EmailFragmentThumbnailCache(), new FixedConnectivity(true),
        NullLogger<AuthenticationService>.Instance, new LogEnvironmentContext());
}
