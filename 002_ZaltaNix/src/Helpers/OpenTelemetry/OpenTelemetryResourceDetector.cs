/*
 * Builds resource attributes from the OpenTelemetryIdentity snapshot taken whenever the SDK calls
 * Detect.
 */
using OpenTelemetry.Resources;

namespace ZaltaNix.Helpers.OpenTelemetry;

internal sealed class OpenTelemetryResourceDetector : IResourceDetector
{
    public Resource Detect() =>
        new(OpenTelemetryResourceMapping.ToResourceAttributes(OpenTelemetryIdentity.Snapshot()));
}
