/*
 * Turns a log context dictionary into compact JSON no longer than a limit. Keys are put in
 * priority order and the lowest-priority keys are dropped until the result fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZaltaNix.Helpers.Logging;

/// <summary>
/// Serializa contexto de log como JSON (máx. longitud configurable).
/// Orden preferido de claves; el resto en su orden original.
/// </summary>
public static class LogMetadataSerializer
{
    private static readonly JsonSerializerOptions Options = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false,
    };

    public static string? Serialize(IReadOnlyDictionary<string, object?> ctx, int maxLength = 2000)
    {
        // An empty context yields null rather than "{}".
        if (ctx.Count == 0)
        {
            return null;
        }

        // Raises any smaller limit to 32; for example, maxLength 10 becomes 32.
        if (maxLength < 32)
        {
            maxLength = 32;
        }

        var preferredOrder = new[]
        {
            "ScreenName",
            "PresentationId",
            "ErrorDomain",
            "ErrorCode",
            "DurationMs",
            "DeviceSessionUuid",
            "LrEventId",
            "LrAttendeeId",
            "UserContactId",
        };

        // Preferred keys that are present come first, in the listed order, followed by the
        // remaining keys in the dictionary's own order. This list then decides which keys are
        // dropped first.
        var keys = preferredOrder.Where(ctx.ContainsKey)
            .Concat(ctx.Keys.Where(k => !preferredOrder.Contains(k, StringComparer.Ordinal)))
            .Distinct(StringComparer.Ordinal)
            .ToList();

        var working = new Dictionary<string, object?>(StringComparer.Ordinal);
        foreach (var key in keys)
        {
            working[key] = ctx[key];
        }

        // Serializes, and if the JSON is too long, removes the last remaining key in priority
        // order and tries again. For example, with a limit of 40, trailing extra keys go before
        // "ScreenName".
        while (working.Count > 0)
        {
            try
            {
                var json = JsonSerializer.Serialize(working, Options);
                if (json.Length <= maxLength)
                {
                    return json;
                }

                var removeKey = keys.LastOrDefault(k => working.ContainsKey(k));
                if (removeKey is null)
                {
                    break;
                }

                working.Remove(removeKey);
                keys.Remove(removeKey);
            }
            catch
            {
                // Any serialization failure, such as a value the serializer cannot handle, gives
                // up with null.
                return null;
            }
        }

        // Reached when every key had to be removed; the output is {"truncated":true}.
        try
        {
            return JsonSerializer.Serialize(new Dictionary<string, object?>
            {
                ["truncated"] = true,
            }, Options);
        }
        catch
        {
            return null;
        }
    }
}
