/*
 * Runs the content page's operations through PresentationDataService, PlaylistEditor and
 * PlaylistSyncService against a temporary database and a scripted server: bookmarks, personal
 * folders, catalog sync, playlists and folder sync. Catalog puts PresentationDataService together
 * through a service container, so its dependencies resolve by type as in the app. The constructor
 * points ZaltaNixPaths at a fresh temporary root, and the Collection attribute keeps this class
 * from running in parallel with the others in that collection. Playlist edits are made locally
 * first and then flushed, and the tests check both the request sequence and the rows left behind.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Content;

/// <summary>
/// The content page's jobs through the services its view model calls, on a temporary database
/// and a scripted server.
/// </summary>
[Collection(nameof(ZaltaNixPaths))]
public sealed class ContentJobsTests : IDisposable
{
    /// <summary>
    /// The data root for this instance, deleted in Dispose after the database.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private readonly TempDb _db = new();
    /// <summary>
    /// UserId and TeamId are the owner ids that folder and playlist calls use.
    /// </summary>
    private readonly ISettingsService _settings = FakeSettings.Create(new() { ["HasApiToken"] = true, ["UserId"] = 5, ["TeamId"] = 2 });

    public ContentJobsTests()
    {
        // The log context the catalog service takes writes its install id under the data root.
        ZaltaNixPaths.Configure(_root, force: true);
    }

    public void Dispose()
    {
        _db.Dispose();
        Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public async Task Favorite_SendsTheToggle_FlagsTheRow_AndTheFavoritesFolderListsIt()
    {
        await SeedAsync(new PresentationEntity { Id = 7, Name = "Cardio" }, new PresentationEntity { Id = 8, Name = "Derma" });
        // The first toggle succeeds and the second is refused with a server error.
        var server = new ScriptedServer((HttpStatusCode.OK, """{"presentation_id":7}"""), (HttpStatusCode.InternalServerError, "{}"));
        var catalog = Catalog(server);
        // A separate instance from the seeded row, so the assertions below see the service set
        // both the card and the stored row.
        var card = new PresentationEntity { Id = 7, Name = "Cardio" };

        Assert.True(await catalog.ToggleBookmarkAsync(card));

        Assert.Equal(("/api/bookmarks/presentations/7/toggle", HttpMethod.Post), (server.Requests[0].PathAndQuery, server.Requests[0].Method));
        Assert.True(card.IsBookmarked);
        // The favorites folder for user 5 lists only the bookmarked presentation.
        Assert.Equal([7], (await catalog.LoadSpecialFolderAsync(ContentSpecialFolders.Favorites, 5)).Presentations.Select(p => p.Id));

        // A refused toggle reports false and leaves the card and the row as they were.
        Assert.False(await catalog.ToggleBookmarkAsync(card));
        Assert.True(card.IsBookmarked);
        await using var db = _db.NewContext();
        Assert.True((await db.Presentations.FindAsync(7))!.IsBookmarked);
    }

    [Fact]
    public async Task PersonalFolder_CreateRenameDelete_SendEachCall_AndTheRowsFollow()
    {
        // The create reply supplies id 31; the rename and delete replies are empty objects.
        var server = ScriptedServer.Json("""{"id":31,"name":"Visits","team_id":2,"user_id":5}""", "{}", "{}");
        var catalog = Catalog(server);

        var created = await catalog.CreateFolderAsync("Visits", null, 5);
        Assert.Equal(31, created!.Id);
        // The created folder is stored locally under the server's id.
        Assert.Equal("Visits", Assert.Single(await catalog.GetAllFoldersOrderedAsync()).Name);

        Assert.NotNull(await catalog.RenameFolderAsync(31, "Q3 visits", 5));
        Assert.Equal("Q3 visits", Assert.Single(await catalog.GetAllFoldersOrderedAsync()).Name);

        Assert.True(await catalog.DeleteFolderAsync(31));
        Assert.Empty(await catalog.GetAllFoldersOrderedAsync());

        Assert.Equal(
            [("/api/folders", HttpMethod.Post), ("/api/folders/31", HttpMethod.Put), ("/api/folders/31", HttpMethod.Delete)],
            server.Requests.Select(r => (r.PathAndQuery, r.Method)));
        // The create body holds only the name and user_id; the null parent is not sent.
        Assert.Equal("""{"name":"Visits","user_id":5}""", server.Requests[0].Body);
        Assert.Contains("\"name\":\"Q3 visits\"", server.Requests[1].Body);
    }

    [Fact]
    public async Task PersonalFolder_RefusedByTheServer_StaysAsItWas()
    {
        await SeedAsync(new FolderEntity { Id = 31, Name = "Visits", Slug = "", Description = "" });
        var catalog = Catalog(new ScriptedServer((HttpStatusCode.InternalServerError, "{}")));

        // Every refused call returns its failure value: null for create and rename, false for
        // delete.
        Assert.Null(await catalog.CreateFolderAsync("Other", null, 5));
        Assert.Null(await catalog.RenameFolderAsync(31, "Q3 visits", 5));
        Assert.False(await catalog.DeleteFolderAsync(31));

        // The stored folder keeps its old name.
        Assert.Equal("Visits", Assert.Single(await catalog.GetAllFoldersOrderedAsync()).Name);
    }

    [Fact]
    public async Task CatalogSync_FillsPresentationsFoldersAndLabels_AndAFailedFetchKeepsThemAndReportsFalse()
    {
        // ByPath gives each endpoint a fixed reply, so the sync can call them in any order and
        // again on the second run.
        var server = new ScriptedServer((HttpStatusCode.OK, "[]"));
        server.ByPath["/api/app/user"] = (HttpStatusCode.OK, """{"id":5,"current_team_id":2}""");
        server.ByPath["/api/app/labels"] = (HttpStatusCode.OK, """[{"id":3,"name":"Heart","presentation_ids":[1]}]""");
        server.ByPath["/api/app/folders"] = (HttpStatusCode.OK, """[{"id":40,"name":"Cardiology","presentation_ids":[1,2]}]""");
        server.ByPath["/api/app/presentations"] = (HttpStatusCode.OK, """[{"id":1,"name":"Cardio"},{"id":2,"name":"Derma"}]""");
        server.ByPath["/api/bookmarks"] = (HttpStatusCode.OK, """[{"presentation_id":2}]""");
        var catalog = Catalog(server);
        var synced = 0;
        // Counts completed syncs.
        catalog.DataSynced += (_, _) => synced++;

        Assert.True(await catalog.SyncAllDataAsync());

        Assert.Equal(1, synced);
        await using (var db = _db.NewContext())
        {
            Assert.Equal(["Cardio", "Derma"], await db.Presentations.OrderBy(p => p.Id).Select(p => p.Name).ToListAsync());
            // Only presentation 2, listed by the bookmarks endpoint, is flagged.
            Assert.Equal([2], await db.Presentations.Where(p => p.IsBookmarked).Select(p => p.Id).ToListAsync());
            // The folder's presentation_ids become join rows.
            Assert.Equal([1, 2], await db.FolderPresentations.Where(f => f.FolderId == 40).OrderBy(f => f.PresentationId).Select(f => f.PresentationId).ToListAsync());
            Assert.Equal("Heart", (await db.Labels.SingleAsync()).Name);
        }

        // A failing presentations fetch ends the run with false and no DataSynced; the catalog
        // already stored stays. That phase keeps its own exception, so LastSyncFailure stays null
        // (the view model's catalog error then shows the generic network copy).
        server.ByPath["/api/app/presentations"] = (HttpStatusCode.InternalServerError, """{"message":"down"}""");
        Assert.False(await catalog.SyncAllDataAsync());
        Assert.Equal(1, synced);
        await using var after = _db.NewContext();
        Assert.Equal(2, await after.Presentations.CountAsync());
    }

    [Fact]
    public async Task Playlist_EditedThenFlushed_SendsCreateAddsAndMove_AndPlaysInTheMovedOrder()
    {
        // The user's team has PlaylistsEnabled, and both presentations exist for the playlist to
        // reference.
        await SeedAsync(new UserEntity { Id = 5, TeamId = 2 }, new TeamEntity { Id = 2, Name = "Sales", PlaylistsEnabled = true },
            new PresentationEntity { Id = 11, Name = "Cardio" }, new PresentationEntity { Id = 12, Name = "Derma" });
        // Edits are made only locally and queued; nothing is sent until FlushAsync.
        var editor = new PlaylistEditor(_db.Factory, _settings);

        var playlist = await editor.CreateAsync("Visit");
        await editor.AddAsync(playlist.Id, 11);
        await editor.AddAsync(playlist.Id, 12);
        // Moves 12 to index 0, so the order becomes 12, 11.
        await editor.MoveAsync(playlist.Id, 12, 0);
        await editor.RenameAsync(playlist.Id, "Monday visit");

        // The uuid is generated locally, and the server's create reply echoes it back.
        var uuid = playlist.Uuid;
        // Five replies in order: create, two adds, the move, then the playlist list fetched after
        // the flush.
        var server = ScriptedServer.Json($$"""{"id":900,"uuid":"{{uuid}}"}""", "{}", "{}", "{}",
            $$"""[{"id":900,"uuid":"{{uuid}}","name":"Monday visit","is_personal":true,"presentations":[{"id":12},{"id":11}]}]""");
        var sync = new PlaylistSyncService(new PlaylistAppApi(server.Api()), _db.Factory, NullLogger<PlaylistSyncService>.Instance,
            _settings, connectivity: new FixedConnectivity(true));
        await sync.FlushAsync();

        // The rename folds into the queued create, so no separate rename goes up.
        Assert.Equal(
            [
                ("/api/app/playlists", HttpMethod.Post),
                ($"/api/app/playlists/{uuid}/presentations", HttpMethod.Post),
                ($"/api/app/playlists/{uuid}/presentations", HttpMethod.Post),
                ($"/api/app/playlists/{uuid}/presentations/12/move", HttpMethod.Put),
                ("/api/app/playlists", HttpMethod.Get),
            ],
            server.Requests.Select(r => (r.PathAndQuery, r.Method)));
        // The create carries the final name, because the rename was folded into it.
        Assert.Equal($$"""{"name":"Monday visit","uuid":"{{uuid}}"}""", server.Requests[0].Body);
        // Adds go up in the order they were made, followed by the move to index 0.
        Assert.Equal(["""{"presentation_id":11}""", """{"presentation_id":12}""", """{"new_index":0}"""], server.Requests.Skip(1).Take(3).Select(r => r.Body));
        await using (var db = _db.NewContext())
        {
            // A completed flush leaves no queued edits.
            Assert.Empty(await db.PlaylistPendingEdits.ToListAsync());
            // The server id 900 from the create reply is stored on the local playlist.
            Assert.Equal(900, (await db.Playlists.SingleAsync()).ServerId);
        }

        // A new catalog service over the same database, with the playlist looked up by its local
        // id.
        var leaf = (await Catalog(server).GetPlaylistLibraryAsync(5)).FindByLocalId(playlist.Id)!;
        Assert.Equal("Monday visit", leaf.Name);
        Assert.Equal([12, 11], leaf.PresentationIds);
        // The session starts on 12: there is nothing before it, and 11 is next.
        var first = PlaylistPlayback.Session(playlist.Id, leaf.PresentationIds, leaf.PresentationIds[0])!;
        Assert.Equal((null, 11), (first.PreviousId, first.NextId));
        // Stepping to 11 makes 12 the previous item and leaves nothing next.
        var second = first.MovingTo(first.NextId!.Value)!;
        Assert.Equal((12, null), (second.PreviousId, second.NextId));
    }

    [Fact]
    public void PlaylistWithARepeatedItem_NextReachesTheLaterItems_AndPreviousTheEarlierCopy()
    {
        // The window passes the slot it steps to: CurrentIndex + 1 for Next, CurrentIndex - 1 for Previous.
        static PlaylistPlayback Next(PlaylistPlayback p) => p.MovingTo(p.NextId!.Value, p.CurrentIndex + 1)!;
        static PlaylistPlayback Previous(PlaylistPlayback p) => p.MovingTo(p.PreviousId!.Value, p.CurrentIndex - 1)!;

        // For [4, 7, 4, 9] starting on the first 4, Next passes slots 1, 2 and 3. Passing the slot
        // is what lets the step leave the second 4 and end on 9 at index 3.
        var last = Next(Next(Next(PlaylistPlayback.Session(1, [4, 7, 4, 9], 4)!)));
        Assert.Equal((9, 3), (last.CurrentId, last.CurrentIndex));

        // For [4, 7, 4], Next reaches 7 at slot 1, and Previous with slot 0 returns to the first
        // 4, not the later copy, so the next id is 7 again.
        var first = Previous(Next(PlaylistPlayback.Session(1, [4, 7, 4], 4)!));
        Assert.Equal((4, 0, 7), (first.CurrentId, first.CurrentIndex, first.NextId));
    }

    [Fact]
    public async Task PersonalPlaylist_Deleted_LeavesNoPlaylistOrEntriesLocally()
    {
        await SeedAsync(new UserEntity { Id = 5, TeamId = 2 }, new TeamEntity { Id = 2, Name = "Sales", PlaylistsEnabled = true },
            new PresentationEntity { Id = 11, Name = "Cardio" });
        var editor = new PlaylistEditor(_db.Factory, _settings);
        var playlist = await editor.CreateAsync("Visit");
        await editor.AddAsync(playlist.Id, 11);

        // Deleting a playlist also removes its entries.
        await editor.DeleteAsync(playlist.Id);

        await using var db = _db.NewContext();
        Assert.Empty(await db.Playlists.ToListAsync());
        Assert.Empty(await db.PlaylistPresentations.ToListAsync());
    }

    [Fact]
    public async Task Playlist_ItemMovedToItsOwnIndexAfterRemovals_KeepsTheOrder()
    {
        await SeedAsync(new UserEntity { Id = 5, TeamId = 2 }, new TeamEntity { Id = 2, Name = "Sales", PlaylistsEnabled = true },
            new PresentationEntity { Id = 11, Name = "A" }, new PresentationEntity { Id = 12, Name = "B" },
            new PresentationEntity { Id = 13, Name = "C" }, new PresentationEntity { Id = 14, Name = "D" });
        var editor = new PlaylistEditor(_db.Factory, _settings);
        var playlist = await editor.CreateAsync("Visit");
        // After adding 11 to 14 and removing the first two, 13 and 14 remain.
        foreach (var id in new[] { 11, 12, 13, 14 })
            await editor.AddAsync(playlist.Id, id);
        await editor.RemoveAsync(playlist.Id, 11);
        await editor.RemoveAsync(playlist.Id, 12);

        await editor.MoveAsync(playlist.Id, 14, 1); // 14 already is the second item

        await using var db = _db.NewContext();
        // Read in the order playback uses: OrderColumn, then Id.
        Assert.Equal([13, 14], await db.PlaylistPresentations.Where(p => p.PlaylistId == playlist.Id)
            .OrderBy(p => p.OrderColumn).ThenBy(p => p.Id).Select(p => p.PresentationId).ToListAsync());
    }

    [Fact]
    public async Task FolderSync_SavesTheNewNameAndParentOfAFolderAlreadyStored()
    {
        // A folder already stored under id 3, with no parent.
        await SeedAsync(new FolderEntity { Id = 3, Name = "Old", Slug = "old", Description = "", TeamId = 2 });
        var server = ScriptedServer.Json("""[{"id":3,"name":"New","slug":"new","team_id":2,"parent_id":9,"presentation_ids":[7]}]""");

        // The reply updates the existing row's name and parent instead of inserting a new folder.
        Assert.True(await Catalog(server).SyncFoldersAsync());

        await using var db = _db.NewContext();
        var folder = await db.Folders.SingleAsync();
        Assert.Equal(("New", 9), (folder.Name, folder.ParentId));
        // The folder's presentation_ids are stored as join rows.
        Assert.Equal([7], await db.FolderPresentations.Where(f => f.FolderId == 3).Select(f => f.PresentationId).ToListAsync());
    }

    /// <summary>The catalog service as App's container builds it, over the scripted server.</summary>
    private PresentationDataService Catalog(ScriptedServer server)
    {
        // AddLogging supplies the ILogger<T> each service asks for.
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton(server.Api());
        services.AddSingleton(_settings);
        services.AddSingleton(_db.Factory);
        services.AddSingleton<IConnectivityService>(new FixedConnectivity(true));
        services.AddSingleton<LogEnvironmentContext>();
        // Each service is registered as a singleton by its concrete type, so the container can
        // build PresentationDataService's own dependencies.
        foreach (var type in new[]
                 {
                     typeof(PresentationDataService), typeof(SearchService), typeof(EventDataService),
                     typeof(TeamLocalDataWipeService), typeof(MailcoachDomainSyncService), typeof(EmailListDataService),
                     typeof(ShareTemplateDataService),
                 })
        {
            services.AddSingleton(type);
        }

        // Each call builds a new provider, so services are not shared between calls to Catalog.
        return services.BuildServiceProvider().GetRequiredService<PresentationDataService>();
    }

    private async Task SeedAsync(params object[] rows)
    {
        // One context for a mixed set of entities; AddRange sorts each row into its own table.
        await using var db = _db.NewContext();
        db.AddRange(rows);
        await db.SaveChangesAsync();
    }
}
