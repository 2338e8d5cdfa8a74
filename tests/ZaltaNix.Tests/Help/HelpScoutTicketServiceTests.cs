/*
 * Tests the "Report a problem" ticket. One stored log entry and fixed settings feed
 * HelpScoutTicketService, and the test checks the single request it posts. The checks cover
 * trimmed text, the screenshot, device info and the log CSV, which is sent Base64-encoded.
 */
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Help;

/// <summary>"Report a problem": the ticket HelpScoutTicketService sends.</summary>
public sealed class HelpScoutTicketServiceTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task Ticket_CarriesSubjectMessageScreenshotDeviceInfoAndTheLatestLogs()
    {
        await using (var db = _db.NewContext())
        {
            // The timestamp of 0 milliseconds becomes the Unix epoch in the CSV, and the comma in
            // the message forces it to be quoted.
            db.LogEntries.Add(new LogEntryEntity { Level = "error", Category = "Sync", Message = "failed, twice", TimestampMs = 0 });
            await db.SaveChangesAsync();
        }
        var server = ScriptedServer.Json("{}");
        var settings = FakeSettings.Create(new() { ["Environment"] = "staging", ["Region"] = "eu" });
        var service = new HelpScoutTicketService(server.Api(), _db.Factory, settings, NullLogger<HelpScoutTicketService>.Instance);

        // The subject and message are trimmed, and the screenshot bytes are sent Base64-encoded.
        await service.SubmitAsync("  Crash ", " It closed. ", [1, 2, 3]);

        Assert.Equal(("/api/helpscout/conversations", HttpMethod.Post), (server.Requests[0].PathAndQuery, server.Requests[0].Method));
        var body = JsonDocument.Parse(server.Requests[0].Body!).RootElement;
        Assert.Equal(("Crash", "It closed.", "AQID"),
            (body.GetProperty("subject").GetString(), body.GetProperty("message").GetString(), body.GetProperty("screenshot").GetString()));
        var device = body.GetProperty("device_info");
        // The region setting "eu" is sent uppercased.
        Assert.Equal(("staging", "EU"), (device.GetProperty("environment").GetString(), device.GetProperty("region").GetString()));
        var csv = Encoding.UTF8.GetString(Convert.FromBase64String(body.GetProperty("log_csv").GetString()!));
        // Row 1 is the first line after the header. The time is written in round-trip ISO 8601
        // form with seven fractional digits.
        Assert.Equal("1970-01-01T00:00:00.0000000Z,error,Sync,\"failed, twice\",,,windows,,", csv.Split('\n')[1]);
    }
}
