/*
 * Contact download tests run against a temporary database, building each downloader from a
 * ScriptedServer's Refit client, empty fake settings and a SearchService over the same context
 * factory. Most tests seed contacts with AddAsync, run a reload or update, then count matches
 * through SearchService, so indexing is judged as the app's search sees it. Later tests drive the
 * downloader's own entry points against a failing reply, a busy flag and a held request.
 */
using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

/// <summary>A full contact reload run with the full-text triggers off, on a migrated SQLite file, checked through the app's search.</summary>
public sealed class UserContactFtsBulkTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own database file, removed in
    /// Dispose.
    /// </summary>
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    private Task<SearchResults> Search(string query) => new SearchService(_db.Factory, NullLogger<SearchService>.Instance).SearchAsync(query);

    private UserContactDownloader Downloader(ScriptedServer server) => new(server.Api(), FakeSettings.Create(new()), _db.Factory,
        NullLogger<UserContactDownloader>.Instance, new SearchService(_db.Factory, NullLogger<SearchService>.Instance));

    /// <summary>
    /// Saves through a context of its own, so the row reaches search the way a single edit does.
    /// </summary>
    private async Task AddAsync(int id, string name)
    {
        await using var db = _db.NewContext();
        db.UserContacts.Add(new UserContactEntity { Id = id, Name = name });
        await db.SaveChangesAsync();
    }

    /// <summary>The downloader's own reload reports progress through the WPF dispatcher, so its delete and batch insert run here.</summary>
    [Fact]
    public async Task Reload_ReplacesEveryContact_IndexesThemOnceAtTheEnd_AndPutsTheTriggersBack()
    {
        await AddAsync(1, "Old Ann");
        await using var db = _db.NewContext();

        // The lambda's return value comes back as count, checked as 2 below.
        var count = await UserContactFtsBulk.RunWithoutTriggersAsync(db, async () =>
        {
            await Downloader(ScriptedServer.Json("{}")).DeleteAllUserContactsAsync();
            // The batches write through other contexts, as the batch download does.
            await using var writer = _db.NewContext();
            await UserContactDownloader.BulkInsertContactsAsync(writer, [new() { Id = 2, Name = "Bo Lee" }, new() { Id = 3, Name = "Cy Ann" }]);
            // Inside the wrapper neither the deleted "Old Ann" nor the new "Cy Ann" is found, so
            // indexing waits for the end.
            Assert.Empty((await Search("ann")).Contacts);
            return 2;
        });

        Assert.Equal(2, count);
        // Only "Cy Ann" matches "ann"; contact ids come back as strings.
        Assert.Equal(["3"], (await Search("ann")).Contacts.Select(c => c.Id));
        // Later single edits are indexed by the restored triggers again.
        await AddAsync(4, "Di Ann");
        // Two matches: "Cy Ann" from the reload and "Di Ann" from the single add.
        Assert.Equal(2, (await Search("ann")).ContactTotal);
    }

    [Fact]
    public async Task FailedReload_StillPutsTheTriggersBack_AndSearchMatchesWhatIsLeft()
    {
        await AddAsync(1, "Old Ann");
        // ScriptedServer repeats its last reply, so every request gets the 500.
        var downloader = Downloader(new ScriptedServer((HttpStatusCode.InternalServerError, "{}")));

        Assert.False(await downloader.ReloadAllUserContactsAsync());

        Assert.Equal("Failed to download contacts. Please try again.", downloader.LastFullDownloadError);
        Assert.Equal(0, (await Search("ann")).ContactTotal);
        await AddAsync(4, "Di Ann");
        // Finding "Di Ann" shows the triggers were restored after the failure.
        Assert.Equal(1, (await Search("ann")).ContactTotal);
    }

    [Fact]
    public async Task Reload_WhileAnUpdateRuns_IsRefused_AndKeepsTheStoredContacts()
    {
        await AddAsync(1, "Ann Lee");
        var downloader = Downloader(ScriptedServer.Json("""{"total_count":0,"batches":[]}"""));
        downloader.IsUpdatingUserContacts = true;

        Assert.False(await downloader.ReloadAllUserContactsAsync());

        await using var db = _db.NewContext();
        Assert.Equal("Ann Lee", Assert.Single(db.UserContacts).Name);
    }

    [Fact]
    public async Task CancelledUpdate_StartsNoBatch_AndRefusesANewSyncUntilItHasEnded()
    {
        var held = new TaskCompletionSource();
        var server = ScriptedServer.Json("""{"total_count":2,"batches":[{"batch_number":1,"start_id":0,"chunk_size":1000}]}""", """{"data":[{"id":5}]}""");
        // The held first request keeps the update in flight while it is cancelled and a second
        // update starts.
        server.Hold = held.Task;
        var downloader = Downloader(server);

        var update = downloader.UpdateUserContactsAsync();
        downloader.CancelAllDownloads();
        var second = downloader.UpdateUserContactsAsync();
        held.SetResult();

        Assert.Equal((0, 0), (await update, await second));
        Assert.False(downloader.IsAnyDownloadActive);
        // Only the batch list request went out: no batch page and nothing from the second call.
        Assert.Single(server.Requests);
    }
}
