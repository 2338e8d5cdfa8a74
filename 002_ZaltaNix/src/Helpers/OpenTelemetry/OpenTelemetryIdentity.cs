/*
 * Holds process-wide telemetry identity: device, OS version, deployment environment, region and
 * signed-in user, all read and written under one lock. Setters are fed by SeedFromServices.
 * Snapshot supplies the resource attributes and CurrentUser the per-log attributes.
 */
namespace ZaltaNix.Helpers.OpenTelemetry;

public static class OpenTelemetryIdentity
{
    private static readonly object Gate = new();
    /// <summary>
    /// Holds the three-part OS version, such as "10.0.22631", until SetDevice supplies another
    /// value.
    /// </summary>
    private static string _osVersion = Environment.OSVersion.Version.ToString(3);
    private static string _deploymentEnvironment = "production";
    private static string? _deviceId;
    private static string? _deviceModel;
    private static string? _region;
    private static OpenTelemetryResourceMapping.Identity _identity;

    public static void SetDevice(string? deviceId, string? deviceModel, string? osVersion)
    {
        lock (Gate)
        {
            // Blank arguments are ignored, so a partial call keeps earlier values.
            if (!string.IsNullOrWhiteSpace(deviceId))
                _deviceId = deviceId;
            if (!string.IsNullOrWhiteSpace(deviceModel))
                _deviceModel = deviceModel;
            if (!string.IsNullOrWhiteSpace(osVersion))
                _osVersion = osVersion;
        }
    }

    public static void SetDeploymentEnvironment(string? environment)
    {
        if (string.IsNullOrWhiteSpace(environment))
            return;
        lock (Gate)
            _deploymentEnvironment = environment.Trim();
    }

    public static void SetRegion(string? region)
    {
        // Unlike the other setters, this one stores null, which clears the region.
        lock (Gate)
            _region = region;
    }

    public static void SetUser(int? userId, int? teamId)
    {
        lock (Gate)
            _identity = new OpenTelemetryResourceMapping.Identity(userId, teamId);
    }

    public static void ClearUser()
    {
        lock (Gate)
            _identity = default;
    }

    public static OpenTelemetryResourceMapping.Identity CurrentUser
    {
        get
        {
            lock (Gate)
                return _identity;
        }
    }

    public static OpenTelemetryResourceMapping.ResourceSnapshot Snapshot()
    {
        // The snapshot is taken under the lock, so it never mixes values from two concurrent
        // updates.
        lock (Gate)
        {
            return new OpenTelemetryResourceMapping.ResourceSnapshot(
                _deviceId,
                _deviceModel,
                _osVersion,
                _deploymentEnvironment,
                _region,
                _identity);
        }
    }
}
