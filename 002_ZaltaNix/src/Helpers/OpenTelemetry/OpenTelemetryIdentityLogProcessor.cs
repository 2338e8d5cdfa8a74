/*
 * Adds the log category and the current user's identity to each log record as it ends, before
 * export. Existing attributes are copied first. The category is added only if it is missing.
 * Identity attributes replace any attributes with the same key. Any exception is swallowed so
 * logging itself is never interrupted.
 */
using OpenTelemetry;
using OpenTelemetry.Logs;

namespace ZaltaNix.Helpers.OpenTelemetry;

internal sealed class OpenTelemetryIdentityLogProcessor : BaseProcessor<LogRecord>
{
    public override void OnEnd(LogRecord data)
    {
        try
        {
            var identity = OpenTelemetryIdentity.CurrentUser;
            var hasCategory = !string.IsNullOrWhiteSpace(data.CategoryName);
            // Records with no identity and no category are left as they are, so no list is built.
            if (identity.IsEmpty && !hasCategory)
                return;

            var attributes = data.Attributes is { Count: > 0 }
                ? new List<KeyValuePair<string, object?>>(data.Attributes.Count + 4)
                : new List<KeyValuePair<string, object?>>(4);

            if (data.Attributes is { Count: > 0 })
                attributes.AddRange(data.Attributes);

            if (hasCategory && attributes.TrueForAll(a =>
                    a.Key != OpenTelemetryLogBridge.LogCategoryKey))
            {
                attributes.Add(new KeyValuePair<string, object?>(
                    OpenTelemetryLogBridge.LogCategoryKey,
                    data.CategoryName));
            }

            foreach (var pair in OpenTelemetryResourceMapping.IdentityAttributes(identity))
            {
                attributes.RemoveAll(a => a.Key == pair.Key);
                attributes.Add(new KeyValuePair<string, object?>(pair.Key, pair.Value));
            }

            // A new list is assigned, so the record's original attribute collection is not
            // modified.
            data.Attributes = attributes;
        }
        catch
        {
            // Never disrupt application logging.
        }
    }
}
