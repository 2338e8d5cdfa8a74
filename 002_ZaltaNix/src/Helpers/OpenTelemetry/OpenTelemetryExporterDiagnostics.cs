/*
 * Listens for OpenTelemetry exporter events and turns failure-related ones into application log
 * entries. EnsureStarted creates a single process-wide listener under a lock, and only the OTLP
 * exporter source is enabled, at Warning and above. Events are forwarded only after AttachLogger
 * supplies a logger. Payload values that mention an API key header are replaced before formatting.
 */
using System.Diagnostics.Tracing;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Helpers.OpenTelemetry;

/// <summary>
/// Forwards OTel exporter diagnostics to app logs to spot OTLP export failures.
/// </summary>
internal sealed class OpenTelemetryExporterDiagnostics : EventListener
{
    private static readonly object Gate = new();
    private static OpenTelemetryExporterDiagnostics? _instance;
    /// <summary>
    /// AttachLogger writes this field and OnEventWritten reads it, possibly on another thread, so
    /// both use the shared lock.
    /// </summary>
    private ILogger? _logger;

    public static void EnsureStarted()
    {
        lock (Gate)
        {
            _instance ??= new OpenTelemetryExporterDiagnostics();
        }
    }

    public static void AttachLogger(ILogger logger)
    {
        // Calling EnsureStarted first lets a logger be attached even if TryAdd never created the
        // listener.
        EnsureStarted();
        lock (Gate)
        {
            if (_instance is not null)
                _instance._logger = logger;
        }
    }

    protected override void OnEventSourceCreated(EventSource eventSource)
    {
        if (!eventSource.Name.Equals(
                "OpenTelemetry-Exporter-OpenTelemetryProtocol",
                StringComparison.Ordinal))
            return;

        EnableEvents(eventSource, EventLevel.Warning, EventKeywords.All);
    }

    protected override void OnEventWritten(EventWrittenEventArgs eventData)
    {
        if (eventData.EventSource.Name?.StartsWith("OpenTelemetry", StringComparison.Ordinal) != true)
            return;

        var name = eventData.EventName;
        // Only events whose names contain Fail, Error or HttpRequest, in any case, are kept.
        if (name is null ||
            (!name.Contains("Fail", StringComparison.OrdinalIgnoreCase) &&
             !name.Contains("Error", StringComparison.OrdinalIgnoreCase) &&
             !name.Contains("HttpRequest", StringComparison.OrdinalIgnoreCase)))
            return;

        ILogger? logger;
        lock (Gate)
        {
            logger = _logger;
        }
        if (logger is null)
            return;

        var detail = FormatPayload(eventData);
        var message = $"{eventData.EventSource.Name}/{eventData.EventName}: {detail}";
        // EventLevel numbers fall as severity rises. Error (2), Critical (1) and LogAlways (0)
        // become warnings, while Warning (3) events are logged as information.
        if (eventData.Level <= EventLevel.Error)
            logger.LogWarning("OpenTelemetry exporter: {Message}", message);
        else
            logger.LogInformation("OpenTelemetry exporter: {Message}", message);
    }

    private static string FormatPayload(EventWrittenEventArgs eventData)
    {
        if (eventData.Payload is null || eventData.Payload.Count == 0)
            return eventData.Message ?? string.Empty;

        try
        {
            // A malformed template makes string.Format throw, and the method then falls back to
            // the space-joined values below.
            if (!string.IsNullOrEmpty(eventData.Message) && eventData.Payload.Count > 0)
                return string.Format(eventData.Message, eventData.Payload.Select(v => (object)Redact(v)).ToArray());
        }
        catch
        {
            // fall through
        }

        return string.Join(
            ' ',
            eventData.Payload.Select(Redact));
    }

    private static string Redact(object? value)
    {
        var raw = value?.ToString() ?? string.Empty;
        // A value mentioning either header name is replaced whole, so a dumped header block loses
        // all of its text, not just the key.
        if (raw.Contains("Otel-Api-Key", StringComparison.OrdinalIgnoreCase) ||
            raw.Contains("api-key", StringComparison.OrdinalIgnoreCase))
            return "[redacted-header]";
        return raw;
    }
}
