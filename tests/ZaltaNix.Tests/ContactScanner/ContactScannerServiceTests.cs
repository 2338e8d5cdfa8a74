/*
 * Takes a business card through ContactScannerService. IdentifyAsync uploads the image bytes with
 * a language, then polls the scanned-contact record until its status reads success and stores it
 * in the temporary database. ResolveAsync sends the corrections with resolved set, and
 * GetByIdAsync reads the record back locally, showing the corrected reply was stored. Progress
 * reports synchronously, so the list of statuses is complete as soon as IdentifyAsync returns.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.ContactScanner;

/// <summary>A business card uploaded, polled until read, then resolved, through ContactScannerService.</summary>
public sealed class ContactScannerServiceTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task Card_IsUploaded_PolledUntilRead_Cached_ThenResolvedWithTheCorrections()
    {
        var server = ScriptedServer.Json(
            """{"id":5,"task_id":"t5","status":"pending"}""",
            """{"id":5,"status":"processing"}""",
            """{"id":5,"status":"success","first_name":"Ana","last_name":"Lopez","company_name":"Acme"}""",
            """{"id":5,"status":"success","first_name":"Anna","last_name":"Lopez","company_name":"Acme"}""");
        var service = new ContactScannerService(server.Api(), _db.Factory, FakeSettings.Create(new()), NullLogger<ContactScannerService>.Instance);
        var progress = new List<string>();

        // Three bytes are enough to act as the upload body.
        var result = await service.IdentifyAsync([0xFF, 0xD8, 0xFF], "de", new Progress(progress.Add));
        var resolved = await service.ResolveAsync(5, new() { ["first_name"] = "Anna" });

        var ready = Assert.IsType<ContactScannerIdentifyResult.Ready>(result);
        Assert.Equal(("Ana Lopez", "Acme"), (ready.Entity.DisplayName, ready.Entity.CompanyName));
        // The pending status in the upload reply is not reported; only the uploading step and each
        // polled status appear.
        Assert.Equal(["uploading", "processing", "success"], progress);
        Assert.Equal([("/api/ocr/identify-contact", HttpMethod.Post), ("/api/scanned-contacts/5", HttpMethod.Get),
            ("/api/scanned-contacts/5", HttpMethod.Get), ("/api/scanned-contacts/5", HttpMethod.Patch)],
            server.Requests.Select(r => (r.PathAndQuery, r.Method)));
        // The language goes up as a form field named language.
        Assert.Contains("name=language", server.Requests[0].Body);
        // The PATCH body holds only the corrections plus resolved: true.
        Assert.Equal("""{"first_name":"Anna","resolved":true}""", server.Requests[3].Body);
        Assert.Equal("Anna Lopez", resolved!.DisplayName);
        // The local copy carries the corrected name from the PATCH reply.
        Assert.Equal("Anna Lopez", (await service.GetByIdAsync(5))!.DisplayName);
    }

    /// <summary>Reports at once, on the calling thread.</summary>
    private sealed class Progress(Action<string> report) : IProgress<string>
    {
        /// <summary>
        /// Calls the delegate directly, whereas Progress&lt;T&gt; would post to the captured
        /// synchronization context and could arrive late.
        /// </summary>
        public void Report(string value) => report(value);
    }
}
