/*
 * Throttles integer progress through ThrottledProgress and applies each published value on the WPF
 * dispatcher at Background priority. It runs the value inline when already on the UI thread or
 * when no application exists. The callback comes from the latest Publish call, so a value flushed
 * later uses the newest callback.
 */
namespace ZaltaNix.Helpers;

/// <summary>
/// UI progress throttle for bar + stacked label updates from background pass work.
/// Percent uses the same leading+trailing debounce as <see cref="ThrottledProgress{T}"/>.
/// </summary>
public sealed class ThrottledUiProgress
{
	private readonly ThrottledProgress<int> _inner;
	private System.Action<int>? _applyOnUi;

	public ThrottledUiProgress(int minIntervalMs = 250)
	{
		_inner = new ThrottledProgress<int>(value =>
		{
			var apply = System.Threading.Volatile.Read(ref _applyOnUi);
			// Reset sets this to null, so a trailing flush that lands after a reset is dropped.
			if (apply == null)
				return;

			InvokeOnUi(() => apply(value));
		}, minIntervalMs);
	}

	public void Publish(int value, System.Action<int> applyOnUi, bool force = false)
	{
		System.ArgumentNullException.ThrowIfNull(applyOnUi);

		System.Threading.Volatile.Write(ref _applyOnUi, applyOnUi);
		if (force)
			_inner.ReportFinal(value);
		else
			_inner.Report(value);
	}

	public void Reset()
	{
		_inner.Reset();
		System.Threading.Volatile.Write(ref _applyOnUi, null);
	}

	private static void InvokeOnUi(System.Action action)
	{
		var dispatcher = System.Windows.Application.Current?.Dispatcher;
		if (dispatcher is null || dispatcher.CheckAccess())
		{
			action();
			return;
		}

		_ = dispatcher.BeginInvoke(
			System.Windows.Threading.DispatcherPriority.Background,
			action);
	}
}
