/*
 * Checks DataAutoSyncService's schedule helpers. The sync-frequency setting maps to an interval:
 * 15 minutes for an unknown value and none at all for manual. A sync is due once the whole
 * interval has passed since the last one.
 */
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

public class DataAutoSyncScheduleTests
{
    [Fact]
    public void Schedule_FollowsTheSyncFrequencySetting_AndManualTurnsItOff()
    {
        var now = DateTimeOffset.FromUnixTimeSeconds(10_000);

        Assert.Equal(TimeSpan.FromMinutes(30), DataAutoSyncService.IntervalFor("30m"));
        Assert.Equal(TimeSpan.FromMinutes(15), DataAutoSyncService.IntervalFor("unknown"));
        Assert.Null(DataAutoSyncService.IntervalFor("manual"));
        Assert.True(DataAutoSyncService.IsDue(0, TimeSpan.FromMinutes(15), now));
        // With now at 10,000 seconds, a sync 899 seconds ago is still inside the 900-second
        // interval, while one exactly 900 seconds ago is due.
        Assert.False(DataAutoSyncService.IsDue(10_000 - 899, TimeSpan.FromMinutes(15), now));
        Assert.True(DataAutoSyncService.IsDue(10_000 - 900, TimeSpan.FromMinutes(15), now));
    }
}
