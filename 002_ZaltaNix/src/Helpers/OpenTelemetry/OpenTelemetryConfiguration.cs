using System.Collections.Generic;
using System.Globalization;

namespace ZaltaNix.Helpers.OpenTelemetry;

public static class OpenTelemetryConfiguration
{
    public const string DefaultEndpoint = "https://otel.collector.example";
    public const string LocalCollectorEndpoint = "http://localhost:14318";

    public const string EnabledEnvName = "OTEL_ENABLED";
    public const string ApiKeyEnvName = "OTEL_API_KEY";
    public const string EndpointEnvName = "OTEL_EXPORTER_OTLP_ENDPOINT";
    public const string SamplerEnvName = "OTEL_TRACES_SAMPLER_ARG";
    public const string EnvironmentEnvName = "OTEL_ENVIRONMENT";

    public static bool IsExportEnabled(
        OpenTelemetryOptions options,
        IReadOnlyDictionary<string, string>? processEnvironment = null)
    {
        var enabled = ReadEnv(processEnvironment, EnabledEnvName);
        if (string.Equals(enabled, "0", StringComparison.Ordinal))
            return false;
        if (string.Equals(enabled, "1", StringComparison.Ordinal))
            return true;
        return options.Enabled;
    }

    public static string? ResolveApiKey(
        OpenTelemetryOptions options,
        IReadOnlyDictionary<string, string>? processEnvironment = null)
    {
        var fromEnv = SanitizeApiKey(ReadEnv(processEnvironment, ApiKeyEnvName));
        if (fromEnv is not null)
            return fromEnv;
        return SanitizeApiKey(options.ApiKey);
    }

    public static string ResolveEndpoint(
        OpenTelemetryOptions options,
        IReadOnlyDictionary<string, string>? processEnvironment = null)
    {
        var fromEnv = ReadEnv(processEnvironment, EndpointEnvName);
        if (!string.IsNullOrWhiteSpace(fromEnv))
            return fromEnv.Trim().TrimEnd('/');
        if (!string.IsNullOrWhiteSpace(options.Endpoint))
            return options.Endpoint!.Trim().TrimEnd('/');
        return DefaultEndpoint;
    }

    public static double ResolveSamplerArg(
        OpenTelemetryOptions options,
        IReadOnlyDictionary<string, string>? processEnvironment = null,
        bool? isDebugBuild = null)
    {
        if (TryParseRatio(ReadEnv(processEnvironment, SamplerEnvName), out var fromEnv))
            return fromEnv;
        if (options.TracesSamplerArg is { } fromConfig && TryClampRatio(fromConfig, out var clampedConfig))
            return clampedConfig;
        if (!(isDebugBuild ?? IsDebugBuild()))
            return 0.15;
        return 1;
    }

    public static string? SanitizeApiKey(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;
        var trimmed = raw.Trim();
        if (trimmed.StartsWith("$(", StringComparison.Ordinal))
            return null;
        if (trimmed.Contains("YOUR_", StringComparison.OrdinalIgnoreCase))
            return null;
        return trimmed;
    }

    internal static bool TryParseRatio(string? raw, out double ratio)
    {
        ratio = 0;
        if (string.IsNullOrWhiteSpace(raw))
            return false;
        if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            return false;
        return TryClampRatio(value, out ratio);
    }

    internal static bool TryClampRatio(double value, out double ratio)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            ratio = 0;
            return false;
        }
        ratio = Math.Clamp(value, 0, 1);
        return true;
    }

    internal static string? ReadEnv(IReadOnlyDictionary<string, string>? env, string key) =>
        env is null
            ? Environment.GetEnvironmentVariable(key)
            : env.TryGetValue(key, out var value) ? value : null;

    internal static bool IsDebugBuild() =>
#if DEBUG
        true;
#else
        false;
#endif
}
