using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

/// <summary>The disk half of the image cache, against a server the test answers.</summary>
public sealed class ImageFileCacheTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private ImageFileCache Cache(ScriptedServer server) => new(_folder, () => new HttpClient(server), NullLogger.Instance);

    [Fact]
    public async Task DownloadedImage_IsStoredOnce_AndServedFromDiskAfterwards()
    {
        var server = ScriptedServer.Json("PNGDATA");
        var cache = Cache(server);

        var first = await cache.GetFileAsync("https://cdn.test/a.png");
        var second = await cache.GetFileAsync("https://cdn.test/a.png");
        var stored = await cache.PrefetchAsync(["https://cdn.test/a.png", null, ""]);

        Assert.Equal(first, second);
        Assert.Equal("PNGDATA", File.ReadAllText(first!));
        Assert.Single(server.Requests);
        Assert.Equal(0, stored);
    }

    [Fact]
    public async Task FailedDownload_StoresNothing_AndEvictedImage_IsFetchedAgain()
    {
        var server = new ScriptedServer((HttpStatusCode.NotFound, ""), (HttpStatusCode.OK, "v1"), (HttpStatusCode.OK, "v2"));
        var cache = Cache(server);
        const string url = "https://cdn.test/b.png";

        Assert.Null(await cache.GetFileAsync(url));
        Assert.Empty(Directory.GetFiles(_folder));

        Assert.Equal("v1", File.ReadAllText((await cache.GetFileAsync(url))!));
        cache.Delete(url);
        Assert.Equal("v2", File.ReadAllText((await cache.GetFileAsync(url))!));
        Assert.Equal(3, server.Requests.Count);
    }
}
