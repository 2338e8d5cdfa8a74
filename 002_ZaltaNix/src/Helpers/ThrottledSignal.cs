namespace ZaltaNix.Helpers;

/// <summary>
/// Throttled wake-up without a payload.
/// Same GUI-flood protection as <see cref="ThrottledProgress{T}"/>, but the
/// callback carries no payload — the caller drains whatever it needs when the
/// signal fires. Reset between runs with <see cref="Reset"/>.
/// </summary>
public sealed class ThrottledSignal
{
	private readonly ThrottledProgress<byte> _inner;

	/// <param name="onFire">Runs on the inner progress's thread; caller is responsible
	/// for any UI marshaling.</param>
	public ThrottledSignal(System.Action onFire, int minIntervalMs = 250)
	{
		System.ArgumentNullException.ThrowIfNull(onFire);

		// The debounce / generation-skip / trailing-flush logic already lives
		// in ThrottledProgress; we just feed it a constant byte and discard.
		_inner = new ThrottledProgress<byte>(_ => onFire(), minIntervalMs);
	}

	/// <summary>Signal that something changed; fires at most once per throttle window.</summary>
	public void Pulse() => _inner.Report(0);

	/// <summary>Force one final pulse, bypassing the throttle window. Use after the
	/// stage's last record to make sure the GUI shows the terminal state.</summary>
	public void PulseFinal() => _inner.ReportFinal(0);

	/// <summary>Restart the throttle window. Next <see cref="Pulse"/> publishes immediately.
	/// Use at the top of a new pass so the new pass's first signal isn't debounced.</summary>
	public void Reset() => _inner.Reset();
}
