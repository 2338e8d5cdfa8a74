namespace ZaltaNix.Helpers.OpenTelemetry;

/// <summary>
/// Pure mapping from provider-selection / device-identity inputs onto the
/// OpenTelemetry resource attribute vocabulary.
/// Deliberately free of any <c>System.Diagnostics</c> or OpenTelemetry-SDK types.
/// </summary>
public static class OpenTelemetryResourceMapping
{
    /// <summary>Stable resource attributes set at registration.</summary>
    public const string ServiceNamespace = "zaltanix";
    public const string ServiceName = "zaltanix-windows";

    public const string RegionAttributeKey = "zaltanix.region";
    public const string UserIdAttributeKey = "user.id";
    public const string TeamIdAttributeKey = "zaltanix.team.id";
    public const string DeviceModelAttributeKey = "device.model.identifier";
    public const string DeploymentEnvironmentAttributeKey = "deployment.environment.name";

    /// <summary>
    /// Gateway region vocabulary: only <c>eu</c> selects the EU Collector;
    /// <c>global</c>/<c>null</c>/unrecognized values fall back to the global
    /// Collector.
    /// </summary>
    public static string RegionAttribute(string? region)
    {
        // Ordinal, case-insensitive: "EU" and "Eu" map to "eu", while null, empty or " eu" with
        // padding map to "global".
        return string.Equals(region, "eu", StringComparison.OrdinalIgnoreCase) ? "eu" : "global";
    }

    /// <summary>
    /// <c>deployment.environment.name</c> precedence:
    ///
    /// 1. <c>OTEL_ENVIRONMENT</c>, when set.
    /// 2. An explicit per-build deployment environment, when known.
    /// 3. API slot mapping: <c>Production</c> → <c>production</c>;
    ///    <c>Staging</c> → <c>staging</c>; anything else → <c>local</c>.
    ///
    /// Debug builds pin <c>local</c> unless <c>OTEL_ENVIRONMENT</c> is set.
    /// </summary>
    public static string DeploymentEnvironment(
        string apiEnvironment,
        string? explicitEnvironment = null,
        IReadOnlyDictionary<string, string>? processEnvironment = null,
        bool? isDebugBuild = null)
    {
        // The process variable wins over everything, including the debug-build pin below, so a
        // debug build can still report a real environment.
        string? env = OpenTelemetryConfiguration.ReadEnv(processEnvironment, "OTEL_ENVIRONMENT");
        if (!string.IsNullOrWhiteSpace(env))
        {
            return env.Trim();
        }

        // An explicit environment beats the debug pin; only the API slot mapping is skipped in
        // debug builds.
        if (!string.IsNullOrWhiteSpace(explicitEnvironment))
        {
            return explicitEnvironment.Trim();
        }

        if (isDebugBuild ?? OpenTelemetryConfiguration.IsDebugBuild())
        {
            return "local";
        }

        // Slot names match case-sensitively, so "production" or "PRODUCTION" fall through to
        // "local".
        return apiEnvironment switch
        {
            "Production" => "production",
            "Staging" => "staging",
            _ => "local",
        };
    }

    /// <summary>Optional session identity attributes; only set ids present.</summary>
    public static Dictionary<string, string> IdentityAttributes(Identity identity)
    {
        // Absent ids add no key rather than an empty value; an empty identity yields an empty
        // dictionary.
        Dictionary<string, string> attributes = new(StringComparer.Ordinal);
        if (identity.UserId is { } userId)
        {
            attributes[UserIdAttributeKey] = userId.ToString();
        }

        if (identity.TeamId is { } teamId)
        {
            attributes[TeamIdAttributeKey] = teamId.ToString();
        }

        return attributes;
    }

    /// <summary>
    /// Converts a snapshot into the exact resource attribute set the SDK builder
    /// should register.
    /// </summary>
    public static Dictionary<string, object> ToResourceAttributes(ResourceSnapshot snapshot)
    {
        // A blank or whitespace device id becomes "unknown" so service.instance.id and device.id
        // are never empty; both keys always carry the same value.
        string deviceId = string.IsNullOrWhiteSpace(snapshot.DeviceId) ? "unknown" : snapshot.DeviceId!;

        Dictionary<string, object> attributes = new(StringComparer.Ordinal)
        {
            ["service.namespace"] = ServiceNamespace,
            ["service.name"] = ServiceName,
            ["service.version"] = AppVersionInfo.Short,
            ["service.instance.id"] = deviceId,
            ["device.id"] = deviceId,
            ["os.type"] = "windows",
            ["os.version"] = snapshot.OsVersion,
            [DeploymentEnvironmentAttributeKey] = snapshot.DeploymentEnvironment,
        };

        if (!string.IsNullOrWhiteSpace(snapshot.DeviceModel))
        {
            attributes[DeviceModelAttributeKey] = snapshot.DeviceModel!;
        }

        // Region is only tagged when non-blank; any non-blank value other than "eu" (any casing)
        // is recorded as "global".
        if (!string.IsNullOrWhiteSpace(snapshot.Region))
        {
            attributes[RegionAttributeKey] = RegionAttribute(snapshot.Region);
        }

        // Identity keys are written last and can overwrite a same-named key already in the
        // dictionary.
        foreach (KeyValuePair<string, string> identityAttribute in IdentityAttributes(snapshot.Identity))
        {
            attributes[identityAttribute.Key] = identityAttribute.Value;
        }

        return attributes;
    }

    /// <summary>Session identity the resource attributes may carry.</summary>
    public readonly record struct Identity(int? UserId, int? TeamId)
    {
        public bool IsEmpty => UserId is null && TeamId is null;
    }

    /// <summary>
    /// Inputs for <see cref="ToResourceAttributes"/>; keeps the mapping pure.
    /// </summary>
    public readonly record struct ResourceSnapshot(
        string? DeviceId,
        string? DeviceModel,
        string OsVersion,
        string DeploymentEnvironment,
        string Region,
        Identity Identity);
}
