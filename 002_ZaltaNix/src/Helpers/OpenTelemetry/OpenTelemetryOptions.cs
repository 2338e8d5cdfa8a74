/*
 * Settings bound from the "OpenTelemetry" configuration section. Enabled defaults to true, and the
 * other values stay null when absent.
 */
namespace ZaltaNix.Helpers.OpenTelemetry;

public sealed class OpenTelemetryOptions
{
    public const string SectionName = "OpenTelemetry";

    public bool Enabled { get; set; } = true;
    public string? Endpoint { get; set; }
    public string? ApiKey { get; set; }
    public string? Environment { get; set; }
    public double? TracesSamplerArg { get; set; }
}
