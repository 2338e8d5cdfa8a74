/*
 * Decides whether an update check may run from team setting, MDM policy, auto-check preference and
 * time since the last successful check. The first failing rule wins, and a manual check can only
 * be blocked by the team or MDM rules.
 */
using ZaltaNix.Contracts;

namespace ZaltaNix.Services;

/// <summary>Pure policy evaluation (unit-testable).</summary>
public static class AppUpdateGateEvaluator
{
    public static readonly TimeSpan DefaultAutoThrottle = TimeSpan.FromHours(24);

    public static AppUpdateGateResult Evaluate(
        bool teamAllowsUpdates,
        bool mdmDisablesPublic,
        bool autoPrefEnabled,
        bool isManual,
        DateTimeOffset? lastSuccessfulCheckUtc,
        DateTimeOffset nowUtc,
        TimeSpan? autoThrottle = null)
    {
        if (!teamAllowsUpdates)
            return AppUpdateGateResult.Blocked(AppUpdateBlockReason.TeamDisabled);
        if (mdmDisablesPublic)
            return AppUpdateGateResult.Blocked(AppUpdateBlockReason.MdmPolicy);
        if (!isManual && !autoPrefEnabled)
            return AppUpdateGateResult.Blocked(AppUpdateBlockReason.AutoPreferenceOff);

        // With the 24-hour default, a check 10 hours after the last one is throttled; at exactly
        // 24 hours, or with no previous check, it is allowed.
        if (!isManual && lastSuccessfulCheckUtc is { } last)
        {
            var throttle = autoThrottle ?? DefaultAutoThrottle;
            if (nowUtc - last < throttle)
                return AppUpdateGateResult.Blocked(AppUpdateBlockReason.Throttled);
        }

        return AppUpdateGateResult.Ok;
    }
}
