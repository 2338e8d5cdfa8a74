using System.Threading;

namespace ZaltaNix.Helpers.Logging;

/// <summary>
/// Ambient Desktop log context propagated via <see cref="AsyncLocal{T}"/>. The provider
/// reads <see cref="Value"/> when a log entry is written and merges it under the entry.
/// </summary>
public static class LogContextAmbient
{
    private static readonly AsyncLocal<LogContext?> Current = new();

    public static LogContext? Value => Current.Value;

    public static IDisposable Push(LogContext context)
    {
        var previous = Current.Value;
        // An empty previous context is replaced outright rather than merged, so the new context's
        // values take precedence over whatever was pushed earlier.
        Current.Value = previous is null || previous.IsEmpty ? context : previous.Merge(context);
        return new PopDisposable(previous);
    }

    private sealed class PopDisposable : IDisposable
    {
        private readonly LogContext? _previous;
        private bool _disposed;

        public PopDisposable(LogContext? previous)
        {
            _previous = previous;
        }

        public void Dispose()
        {
            // A second Dispose is ignored so a double dispose cannot overwrite a context pushed
            // later.
            if (_disposed) return;
            _disposed = true;
            // Restores the value captured at push time, not the merged one, so disposing scopes
            // out of order can resurrect a context that was already popped.
            Current.Value = _previous;
        }
    }
}
