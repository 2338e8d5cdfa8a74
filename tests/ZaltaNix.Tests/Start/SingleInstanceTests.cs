using ZaltaNix.Helpers;

namespace ZaltaNix.Tests.Start;

[Collection(nameof(ZaltaNixPaths))]
public class SingleInstanceTests
{
    [Fact]
    public async Task SecondLaunch_HandsItsArgumentsToTheOwner_AndOwnsOnceTheOwnerIsGone()
    {
        ZaltaNixPaths.Configure(Directory.CreateTempSubdirectory().FullName, force: true);
        var owner = new SingleInstance();
        Assert.True(owner.TryOwn([]));

        // A launch that arrives before the owner subscribes is kept for it.
        var secondOwns = await Task.Run(() =>
        {
            using var second = new SingleInstance();
            return second.TryOwn(["zaltanix://x-callback-url/open-main"]);
        });
        var received = new TaskCompletionSource<SingleInstanceRequest>();
        owner.Subscribe(request => received.TrySetResult(request));

        Assert.False(secondOwns);
        Assert.Equal(["zaltanix://x-callback-url/open-main"], (await received.Task.WaitAsync(TimeSpan.FromSeconds(5))).Args!);

        owner.Dispose();
        using var next = new SingleInstance();
        Assert.True(next.TryOwn([]));
    }
}
