namespace ZaltaNix.Helpers;

/// <summary>
/// Coalesces high-volume progress reports (e.g., one per file synced) into a
/// bounded stream — at most one immediate publish per <paramref name="minIntervalMs"/>,
/// with a trailing flush so the final value always lands.
///
/// Semantics:
///   - Report(value): bound for publish. If the throttle window has elapsed,
///     publish immediately and reset the timer. Otherwise stash as the
///     pending value and schedule one trailing flush at the end of the
///     window. If more reports arrive while the flush is pending, only the
///     latest value is published.
///   - ReportFinal(value): always publishes immediately, ignoring the
///     throttle. Use for the 100% mark so the user sees the completion
///     state precisely.
///   - Reset(): clears the throttle so the next Report publishes immediately.
///     Use at the start of a new pass when prior-pass progress should not
///     suppress the first event of the new pass.
///
/// Thread-safety: Report can be called from any thread (it's typically the
/// thread pool / Task.Run callback). Publishes run the handler on the
/// calling or thread-pool thread; marshaling to the UI is the handler's job.
/// </summary>
public sealed class ThrottledProgress<T> : System.IProgress<T>
{
	private readonly System.Action<T> _handler;
	private readonly int _minIntervalMs;

	private long _lastReportTicks;       // TickCount64 of last publish
	private T? _latest;
	private bool _hasLatest;
	private bool _flushQueued;
	// Bumped by Reset / forced ReportFinal so a queued trailing flush
	// can detect it has been superseded and skip publishing a now-stale
	// value (e.g., from the previous copy operation).
	private int _generation;
	private readonly object _gate = new();

	public ThrottledProgress(System.Action<T> handler, int minIntervalMs = 250)
	{
		_handler = handler ?? throw new System.ArgumentNullException(nameof(handler));
		// Intervals are clamped to at least 50 ms; for example, 10 becomes 50.
		_minIntervalMs = System.Math.Max(50, minIntervalMs);
	}

	/// <summary>
	/// Convenience overload: throttle an <see cref="System.IProgress{T}"/> sink.
	/// Publishes are forwarded by calling <c>inner.Report</c>.
	/// </summary>
	public ThrottledProgress(System.IProgress<T> inner, int minIntervalMs = 250)
		: this(v => inner.Report(v), minIntervalMs)
	{
		System.ArgumentNullException.ThrowIfNull(inner);
	}

	public void Report(T value)
	{
		Publish(value, force: false);
	}

	public void ReportFinal(T value)
	{
		Publish(value, force: true);
	}

	public void Reset()
	{
		lock (_gate)
		{
			_hasLatest = false;
			_flushQueued = false;
			_latest = default;
		}
		// Bump generation OUTSIDE the lock to keep the lock window small;
		// any queued flush that wakes after this sees mismatched generation
		// and quietly skips its publish.
		System.Threading.Interlocked.Increment(ref _generation);
		// A zero tick value makes now - last exceed the interval, so the next Report publishes
		// immediately.
		System.Threading.Interlocked.Exchange(ref _lastReportTicks, 0);
	}

	private void Publish(T value, bool force)
	{
		lock (_gate)
		{
			// Every report is stored first, so a trailing flush publishes the newest value even if
			// this call publishes directly.
			_latest = value;
			_hasLatest = true;
		}

		if (force)
		{
			// Final report — bump generation so any queued trailing
			// flush bails instead of emitting the same value again.
			System.Threading.Interlocked.Increment(ref _generation);
			System.Threading.Interlocked.Exchange(ref _lastReportTicks,
				System.Environment.TickCount64);
			lock (_gate) { _flushQueued = false; }

			_handler(value);
			return;
		}

		var now = System.Environment.TickCount64;
		var last = System.Threading.Interlocked.Read(ref _lastReportTicks);
		// The first Report after construction publishes immediately because _lastReportTicks
		// starts at 0.
		if (now - last >= _minIntervalMs)
		{
			// Only the thread that wins the CAS publishes directly; losers fall through to queue a
			// trailing flush.
			if (System.Threading.Interlocked.CompareExchange(
				ref _lastReportTicks, now, last) == last)
			{
				_handler(value);
				return;
			}
		}

		bool queue;
		int gen;
		lock (_gate)
		{
			// At most one trailing flush is pending at a time; later reports only replace _latest.
			queue = !_flushQueued;
			if (queue) _flushQueued = true;
			// The generation is captured under the lock with the queue decision, so a later Reset
			// or ReportFinal is detected when the flush wakes.
			gen = _generation;
		}

		if (!queue)
			return;

		// Waits out the rest of the window; with a 250 ms interval and 100 ms elapsed this is 150
		// ms, and at least 1.
		var wait = System.Math.Max(1,
			(int)(_minIntervalMs - (System.Environment.TickCount64 - last)));
		System.Threading.Tasks.Task.Run(async () =>
		{
			try { await System.Threading.Tasks.Task.Delay(wait).ConfigureAwait(false); }
			catch { }

			T toPublish;
			lock (_gate)
			{
				_flushQueued = false;
				// If Reset / ReportFinal advanced the generation while we
				// were sleeping, this queued value is stale (probably from
				// the previous operation) — skip the publish.
				if (gen != _generation || !_hasLatest)
					return;
				toPublish = _latest!;
			}

			// The flush counts as a publish, so a new window starts from it.
			System.Threading.Interlocked.Exchange(
				ref _lastReportTicks, System.Environment.TickCount64);
			_handler(toPublish);
		});
	}
}
