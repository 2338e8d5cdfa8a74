/*
 * Each test seeds a team row as needed and builds UserContactCrmSyncService over its own database,
 * a settings dictionary and a ScriptedServer, with PollInterval cut to one millisecond so polling
 * finishes quickly. FindSalesforceTeamAsync decides from the team row and the signed-in user
 * whether there is a sync to wait for; WaitAsync starts it, polls its status and returns a
 * follow-up (Download or Stop) with an optional alert. The first test chains both through
 * UserContactCrmUpdateSession.
 */
using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

/// <summary>
/// The CRM half of "Update contacts": finding a Salesforce team, starting the server's sync and
/// polling it, through the generated client against a server the test scripts.
/// </summary>
public sealed class UserContactCrmSyncTests : IDisposable
{
    private readonly TempDb _db = new();
    /// <summary>
    /// UserId 7 and UserContactsSyncedAt 1700000000 are what make the expected start path
    /// /api/users/7/v4/crm/sync?startAt=1700000000.
    /// </summary>
    private readonly Dictionary<string, object?> _settings = new() { ["UserId"] = 7, ["TeamId"] = 1, ["UserContactsSyncedAt"] = 1700000000L };

    public void Dispose() => _db.Dispose();

    private async Task AddTeam(string provider, bool crmEnabled = true)
    {
        await using var db = _db.NewContext();
        // CrmName is padded so the tests can check that the display name is trimmed to SF Prod.
        db.Teams.Add(new TeamEntity { Id = 1, Name = "T", CrmProvider = provider, CrmEnabled = crmEnabled, CrmName = " SF Prod " });
        await db.SaveChangesAsync();
    }

    /// <summary>The service against <paramref name="server"/>, whose first reply answers the start call and the rest each status poll.</summary>
    private UserContactCrmSyncService Service(ScriptedServer server, TimeSpan? maxWait = null)
    {
        return new UserContactCrmSyncService(server.Api<IUserContactCrmSyncApi>(), _db.Factory, FakeSettings.Create(_settings), NullLogger<UserContactCrmSyncService>.Instance)
        {
            PollInterval = TimeSpan.FromMilliseconds(1),
            MaxWait = maxWait ?? TimeSpan.FromMinutes(1),
        };
    }

    [Fact]
    public async Task UpdateContacts_StartsTheSync_PollsUntilItSucceeds_ThenDownloads()
    {
        await AddTeam("Salesforce");
        // Four replies: {} answers the start call, queued and running keep the poll going, and
        // succeeded ends it, which is why three status requests are counted.
        var server = ScriptedServer.Json("{}", """{"state":"queued"}""", """{"state":"running"}""", """{"state":"succeeded"}""");
        var service = Service(server);
        var session = new UserContactCrmUpdateSession();
        var downloads = 0;
        var alerts = new List<string>();

        // The download callback only counts its calls; alerts.Add collects any alert the session
        // raises.
        await session.RunAsync(service.FindSalesforceTeamAsync, service.WaitAsync, _ => { downloads++; return Task.CompletedTask; }, alerts.Add, default);

        Assert.Equal("/api/users/7/v4/crm/sync?startAt=1700000000", server.Requests[0].PathAndQuery);
        Assert.Equal(3, server.Requests.Count(r => r.PathAndQuery == "/api/users/7/v4/crm/sync/status"));
        Assert.Equal("SF Prod", session.DisplayName);
        Assert.Equal((1, true), (downloads, session.DidDownload));
        Assert.Empty(alerts);
    }

    [Fact]
    public async Task NoSalesforceTeam_MeansNothingToWaitFor()
    {
        await AddTeam("hubspot");
        // A hubspot team gives no Salesforce team to wait for.
        Assert.Null(await Service(new ScriptedServer()).FindSalesforceTeamAsync(default));
    }

    [Fact]
    public async Task NoSignedInUser_MeansNothingToWaitFor_EvenOnASalesforceTeam()
    {
        await AddTeam("Salesforce");
        _settings.Remove("UserId");
        // Without a stored UserId the search yields null even though a Salesforce team is in the
        // database.
        Assert.Null(await Service(new ScriptedServer()).FindSalesforceTeamAsync(default));
    }

    [Fact]
    public async Task FailedSync_DownloadsWithTheServersReasonAsAlert()
    {
        var team = new UserContactCrmTeam(7, "SF");

        // The upper-case FAILED is still read as a failure, and the alert uses the trimmed message
        // rather than the reason code.
        var result = await Service(ScriptedServer.Json("{}", """{"state":"FAILED","reason":"token_expired","message":" Reconnect Salesforce "}""")).WaitAsync(team, default);

        Assert.Equal(UserContactCrmSyncFollowUp.Download, result.FollowUp);
        Assert.Equal("Syncing contacts from SF failed: Reconnect Salesforce", result.Alert);
    }

    [Fact]
    public async Task StartErrors_AlertAndStillDownload_ExceptARejectedSignIn_AndARunningSyncIsWaitedFor()
    {
        var team = new UserContactCrmTeam(7, "SF");

        // A 500 on the start call still leads to Download, with an alert naming the team.
        var down = await Service(new ScriptedServer((HttpStatusCode.InternalServerError, "{}"))).WaitAsync(team, default);
        Assert.Equal((UserContactCrmSyncFollowUp.Download, "Could not start syncing contacts from SF."), (down.FollowUp, down.Alert));

        // A 401 on start returns Stop with no alert, so nothing is downloaded after the sign-in is
        // rejected.
        var signedOut = await Service(new ScriptedServer((HttpStatusCode.Unauthorized, "{}"))).WaitAsync(team, default);
        Assert.Equal((UserContactCrmSyncFollowUp.Stop, null), (signedOut.FollowUp, signedOut.Alert));

        // A 409 on start is handled as a sync already running: the service polls status instead,
        // and completed counts as success, so there is no alert.
        var running = new ScriptedServer((HttpStatusCode.Conflict, "{}"), (HttpStatusCode.OK, """{"state":"completed"}"""));
        Assert.Null((await Service(running).WaitAsync(team, default)).Alert);
        Assert.Contains(running.Requests, r => r.PathAndQuery == "/api/users/7/v4/crm/sync/status");
    }

    [Fact]
    public async Task ASyncStillRunningPastTheWait_DownloadsWhatIsThere_WithANote()
    {
        // With MaxWait of zero the service gives up while the status still says running, and
        // downloads with a still-syncing note.
        var result = await Service(ScriptedServer.Json("{}", """{"state":"running"}"""), TimeSpan.Zero).WaitAsync(new UserContactCrmTeam(7, "SF"), default);

        Assert.Equal(UserContactCrmSyncFollowUp.Download, result.FollowUp);
        Assert.StartsWith("SF is still syncing", result.Alert);
    }
}
