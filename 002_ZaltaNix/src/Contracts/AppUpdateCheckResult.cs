/*
 * Immutable record reporting an update check's gate outcome, install state and versions.
 */
namespace ZaltaNix.Contracts;

public sealed record AppUpdateCheckResult(
    AppUpdateGateResult Gate,
    bool IsInstalled,
    bool UpdateAvailable,
    string? CurrentVersion,
    string? AvailableVersion)
{
    /// <summary>
    /// Reports no update and null versions, and install state defaults to false.
    /// </summary>
    public static AppUpdateCheckResult Blocked(AppUpdateGateResult gate, bool isInstalled = false) =>
        new(gate, isInstalled, false, null, null);
}
