namespace ZaltaNix.Helpers;

/// <summary>
/// Coalesces overlapping async work to a single in-flight <see cref="Task{T}"/> so concurrent
/// callers share one run.
/// </summary>
public sealed class SingleFlightTask<T>
{
    private readonly object _gate = new();
    private Task<T>? _inFlight;

    public bool IsInFlight
    {
        get
        {
            lock (_gate)
            {
                var task = _inFlight;
                return task is { IsCompleted: false };
            }
        }
    }

    /// <summary>
    /// Starts <paramref name="factory"/> when nothing is in flight; otherwise returns the active task.
    /// The factory must not capture the returned task.
    /// </summary>
    public Task<T> RunAsync(Func<Task<T>> factory)
    {
        ArgumentNullException.ThrowIfNull(factory);

        Task<T> task;
        lock (_gate)
        {
            // A completed task is never returned, so a caller after a finished or failed run
            // starts a fresh one.
            if (_inFlight is { IsCompleted: false } active)
            {
                return active;
            }

            // The factory runs under the lock, so it must start work and return quickly; a
            // synchronous throw leaves the previous state unchanged.
            task = factory();
            _inFlight = task;
            // Clearing is left to a continuation so callers are not blocked; failures are observed
            // there.
            _ = ObserveCompletionAsync(task);
        }

        return task;
    }

    private async Task ObserveCompletionAsync(Task<T> task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch
        {
        }
        finally
        {
            lock (_gate)
            {
                // Only clears its own task, so a newer run started after this one finished is not
                // wiped.
                if (ReferenceEquals(_inFlight, task))
                {
                    _inFlight = null;
                }
            }
        }
    }
}
