namespace ZaltaNix.Helpers;

/// <summary>
/// Shared debounce/versioning surface for type-ahead searches. Every search host
/// (Share, Compose, Send Email, Quick Share) drives one of these behind its own ComboBox/
/// TextChanged handler -- schedule on each keystroke, and the wait surfaces whether the
/// delay was abandoned because a newer query superseded it. Each in-flight awaiter holds
/// its OWN token captured at <see cref="Schedule(int)"/> time, so a wait is never left
/// parked on a cancelled token.
/// </summary>
public sealed class SearchDebouncer : IDisposable
{
    public const int DefaultDelayMs = 250;

    private int _delayMs = DefaultDelayMs;
    private CancellationTokenSource? _cts;
    private bool _disposed;

    /// <summary>Cancels any in-flight debounce and starts a fresh one, returning ITS OWN
    /// token. The previous wait's token is cancelled as a unit, so both a stale in-flight
    /// search and any attached awaiters observe the abandon together.</summary>
    public CancellationToken Schedule(int delayMs = DefaultDelayMs)
        => Schedule(delayMs, CancellationToken.None);

    /// <summary>Same as <see cref="Schedule(int)"/>, but the debounce ALSO cancels when
    /// <paramref name="link"/> does — a host folding its widget-level cancellation into the
    /// token the debounce returns.</summary>
    public CancellationToken Schedule(int delayMs, CancellationToken link)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // Negative delays are clamped to 0; the delay applies to the next WaitAsync.
        _delayMs = delayMs < 0 ? 0 : delayMs;
        return Replace(ref _cts, link);
    }

    /// <summary>Waits for the scheduled delay; <c>true</c> = the delay elapsed unabandoned
    /// (safe to search), <c>false</c> = a newer <see cref="Schedule(int)"/> superseded it or
    /// nothing is scheduled. Waits on a SNAPSHOT of the current token.</summary>
    public Task<bool> WaitAsync()
    {
        // With nothing scheduled, an already-cancelled token makes the wait return false at once.
        var token = _cts?.Token ?? new CancellationToken(true);
        return DelayAsync(_delayMs, token);
    }

    /// <summary>Cancels and disposes any in-flight debounce — every await on its token
    /// resolves as abandoned.</summary>
    public void Cancel()
    {
        // The field is cleared before cancelling, so a later WaitAsync sees nothing scheduled.
        var cts = _cts;
        _cts = null;
        if (cts == null) return;
        try { cts.Cancel(); } catch (ObjectDisposedException) { /* raced Dispose/Cancel on that cts */ }
        cts.Dispose();
    }

    /// <summary>Cancels <paramref name="field"/>'s current token source, installs and
    /// returns a fresh one (linked to <paramref name="link"/> when it can cancel). Static,
    /// so other type-ahead hosts can key their in-flight requests off the same primitive
    /// without an instance — the returned token is the one its request should honour.</summary>
    public static CancellationToken Replace(ref CancellationTokenSource? field, CancellationToken link = default)
    {
        // The old source is cancelled before the new one is installed, so any awaiter on it sees
        // the abandon.
        var old = field;
        // Raced old tokens are already dead — replace regardless.
        try { old?.Cancel(); } catch (ObjectDisposedException) { }
        // Only a cancellable link is linked; a default token would add nothing.
        field = link.CanBeCanceled
            ? CancellationTokenSource.CreateLinkedTokenSource(link)
            : new CancellationTokenSource();
        // Disposed after cancel, so awaiters already registered still observe cancellation.
        old?.Dispose();
        return field.Token;
    }

    /// <summary>Shared cancellable delay: <c>true</c> = the delay ran out, <c>false</c> =
    /// the token cancelled it first.</summary>
    public static async Task<bool> DelayAsync(int delayMs, CancellationToken token)
    {
        try
        {
            await Task.Delay(delayMs, token).ConfigureAwait(false);
            // Re-checks the token so a cancel racing the completed delay still reports abandoned.
            return !token.IsCancellationRequested;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        // Dispose is idempotent; afterwards Schedule throws ObjectDisposedException.
        if (_disposed) return;
        _disposed = true;
        Cancel();
    }
}
