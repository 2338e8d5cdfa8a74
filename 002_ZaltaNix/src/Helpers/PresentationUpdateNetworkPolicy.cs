namespace ZaltaNix.Helpers;

/// <summary>
/// Pure policy for unattended background pack updates. Manual downloads are not gated
/// here — only passive prefetch uses this.
/// </summary>
public static class PresentationUpdateNetworkPolicy
{
    /// <summary>
    /// True when a background update may start given current connectivity and cost hints.
    /// Constrained networks never auto-stage; expensive links require <paramref name="allowMetered"/>.
    /// </summary>
    public static bool ShouldAutoStage(
        bool isOnline,
        bool isExpensive,
        bool isConstrained,
        bool allowMetered)
    {
        if (!isOnline)
        {
            return false;
        }

        // Constrained is checked before cost, so allowMetered cannot override it.
        if (isConstrained)
        {
            return false;
        }

        if (isExpensive)
        {
            return allowMetered;
        }

        return true;
    }
}
