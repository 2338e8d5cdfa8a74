using System.Threading;

namespace ZaltaNix.Services;

/// <summary>State for an in-flight / staged update.</summary>
internal sealed class StagedUpdateSlot
{
    /// <summary>
    /// Fields, not properties, so Interlocked and Volatile can act on them. Generation tells a
    /// newer update apart from a superseded one.
    /// </summary>
    public StagedUpdatePhase Phase;
    public double Progress;
    public ulong Generation;
    public CancellationTokenSource? Cts;
}
