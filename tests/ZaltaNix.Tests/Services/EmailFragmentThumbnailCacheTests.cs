using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

public sealed class EmailFragmentThumbnailCacheTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), $"zaltanix-thumbs-{Guid.NewGuid():N}");

    public void Dispose()
    {
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, recursive: true);
    }

    [Fact]
    public void EditedFragment_MissesTheOldThumbnail_AndStoringTheNewOneDropsIt()
    {
        var cache = new EmailFragmentThumbnailCache(_folder);
        var v1 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var v2 = v1.AddHours(1);
        cache.Write(4, v1, [1]);
        cache.Write(44, v1, [9]);

        Assert.Equal([1], cache.TryRead(4, v1));
        Assert.Null(cache.TryRead(4, v2));

        cache.Write(4, v2, [2]);

        Assert.Equal([2], cache.TryRead(4, v2));
        Assert.Null(cache.TryRead(4, v1));
        Assert.Equal([9], cache.TryRead(44, v1));
    }
}
