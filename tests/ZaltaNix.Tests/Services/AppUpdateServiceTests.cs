using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

/// <summary>The update check's gates before Velopack: team policy, the user's preference and the throttle.</summary>
public class AppUpdateServiceTests
{
    [Fact]
    public async Task Check_StopsAtTeamPolicy_Preference_AndThrottle_ThenAtTheMissingInstall()
    {
        using var temp = new TempDb();
        using (var db = temp.NewContext())
        {
            db.Teams.Add(new TeamEntity { Id = 3, CheckForUpdatesDesktop = false });
            db.SaveChanges();
        }

        var settings = new Dictionary<string, object?> { ["TeamId"] = 3, ["CheckForUpdatesAutomatically"] = true };
        var updates = new AppUpdateService(temp.Factory, FakeSettings.Create(settings), TimeProvider.System,
            NullLogger<AppUpdateService>.Instance);
        async Task<AppUpdateBlockReason> Reason(bool manual) => (await updates.CheckForUpdatesAsync(manual)).Gate.Reason;

        // The team's policy holds even for a manual check.
        Assert.Equal(AppUpdateBlockReason.TeamDisabled, await Reason(manual: true));

        // A team without a stored row allows checks; automatic ones follow the preference, then the 24-hour throttle.
        settings["TeamId"] = 4;
        settings["CheckForUpdatesAutomatically"] = false;
        Assert.Equal(AppUpdateBlockReason.AutoPreferenceOff, await Reason(manual: false));
        settings["CheckForUpdatesAutomatically"] = true;
        settings["last_velopack_update_check_utc"] = DateTimeOffset.UtcNow.AddHours(-1).ToString("o");
        Assert.Equal(AppUpdateBlockReason.Throttled, await Reason(manual: false));
        settings["last_velopack_update_check_utc"] = DateTimeOffset.UtcNow.AddHours(-25).ToString("o");
        Assert.Equal(AppUpdateBlockReason.NotInstalled, await Reason(manual: false));

        // A manual check skips preference and throttle alike.
        settings["CheckForUpdatesAutomatically"] = false;
        settings["last_velopack_update_check_utc"] = DateTimeOffset.UtcNow.ToString("o");
        Assert.Equal(AppUpdateBlockReason.NotInstalled, await Reason(manual: true));
    }
}
