namespace ZaltaNix.Contracts;

/// <summary>Outcome of the update gates: allowed, or the single reason that blocked it.</summary>
public sealed record AppUpdateGateResult(AppUpdateBlockReason Reason)
{
    public static AppUpdateGateResult Ok { get; } = new(AppUpdateBlockReason.Allowed);

    public static AppUpdateGateResult Blocked(AppUpdateBlockReason reason) => new(reason);

    public bool Allowed => Reason == AppUpdateBlockReason.Allowed;
}
