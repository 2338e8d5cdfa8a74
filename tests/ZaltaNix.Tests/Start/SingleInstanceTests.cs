/*
 * Checks two launch rules. A second SingleInstance does not own, but its arguments still reach the
 * owner even when the owner subscribes later, and ownership is free again once the owner is
 * disposed. PendingDeepLinkService queues a launch deep link only once, holds it while signed out,
 * and hands it out a single time after sign-in.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Start;

/// <summary>
/// Shares the xUnit collection named for ZaltaNixPaths, so tests that configure those global paths
/// run one after another, not in parallel.
/// </summary>
[Collection(nameof(ZaltaNixPaths))]
public class SingleInstanceTests
{
    [Fact]
    public async Task SecondLaunch_HandsItsArgumentsToTheOwner_AndOwnsOnceTheOwnerIsGone()
    {
        // A new temp root, so the owner's TryOwn below starts from unclaimed state.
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
        // WaitAsync caps the wait at five seconds, so a lost hand-off fails the test instead of
        // hanging it.
        Assert.Equal(["zaltanix://x-callback-url/open-main"], (await received.Task.WaitAsync(TimeSpan.FromSeconds(5))).Args!);

        // Disposing the owner releases ownership, which is what lets the next instance's TryOwn
        // succeed.
        owner.Dispose();
        using var next = new SingleInstance();
        Assert.True(next.TryOwn([]));
    }

    [Fact]
    public void LaunchDeepLink_IsQueuedOnce_AndHandedToTheShellOnceSignedIn()
    {
        const string link = "zaltanix://x-callback-url/open-presentation?presentation_id=12";
        var settings = new Dictionary<string, object?>();
        // Only the settings argument is real, and sign-in state is read from the HasApiToken
        // entry, which the test flips further down.
        var auth = new AuthenticationService(null!, FakeSettings.Create(settings), null!, null!, null!, null!, null!, null!, null!);
        var pending = new PendingDeepLinkService(auth, null!, TimeProvider.System, NullLogger<PendingDeepLinkService>.Instance);

        // The link is picked out from among other arguments such as "--data-root".
        Assert.True(pending.TryQueueFromArgs(["--data-root", link]));
        // The same link arriving while one is already queued is refused, so a repeated launch does
        // not queue it twice.
        Assert.False(pending.TryQueueFromArgs([link]));
        // Signed out, the link stays queued for the shell's drain after sign-in.
        Assert.False(pending.TryBeginExecute(out _));
        settings["HasApiToken"] = true;
        Assert.True(pending.TryBeginExecute(out var taken));
        Assert.Equal(("open-presentation", 12), (taken.Action, taken.PresentationId));
        pending.CompleteExecute(actionExecuted: true);
        // Once CompleteExecute has run, nothing is left to take, so the link runs exactly once.
        Assert.False(pending.TryBeginExecute(out _));
    }
}
