namespace ZaltaNix.Helpers;

/// <summary>
/// Answers "is there at least one camera hardware device?" Emulators and remote-desktop
/// hosts often have zero, so callers use this as a hard gate.
/// A positive result is cached for the process lifetime.
/// </summary>
public static class CameraDeviceProbe
{
    /// <summary>
    /// Only true is ever stored; a false or failed probe is retried on the next call.
    /// </summary>
    private static bool? _cached;

    /// <summary>Test seam — emulators have no hardware camera, so tests can pin this.</summary>
    internal static bool? OverrideForTests { get; set; }

    private static readonly SemaphoreSlim Gate = new(1, 1);

    public static async Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        if (OverrideForTests is { } ov)
            return ov;
        // Fast path without the semaphore; the second check under the gate stops concurrent
        // callers from enumerating twice.
        if (_cached is { } cached)
            return cached;

        // Cancellation applies only to waiting for the gate, not to the device enumeration.
        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (OverrideForTests is { } ov2)
                return ov2;
            if (_cached is { } cached2)
                return cached2;

            try
            {
                var devices = await Windows.Devices.Enumeration.DeviceInformation
                    .FindAllAsync(Windows.Devices.Enumeration.DeviceClass.VideoCapture);

                var result = devices.Count > 0;
                if (result)
                    _cached = true;

                return result;
            }
            catch
            {
                // An enumeration failure reports no camera and is not cached.
                return false;
            }
        }
        finally
        {
            Gate.Release();
        }
    }
}
