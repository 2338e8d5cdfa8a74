/*
 * Turns a JSON validation error body into display strings. Read and ReadField parse the text with
 * JsonDocument and use TryGetErrors to find an object-valued "errors" property. When that is
 * absent, they fall back to the top-level "message" through FirstText. Otherwise Collect gathers
 * every field's messages. Blank input and malformed JSON give empty results instead of exceptions.
 */
using System.Text.Json;

namespace ZaltaNix.Helpers;

/// <summary>
///     Reads the backend reactive-validation 422 body: field-specific messages under <c>errors</c>, else top-level
///     <c>message</c>.
/// </summary>
public static class ApiValidationMessages
{
    /// <summary>
    /// Returns the messages in property order. For example, {"errors":{"a":["x"],"b":"y"}} gives
    /// ["x","y"].
    /// </summary>
    public static IReadOnlyList<string> Read(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            using var doc = JsonDocument.Parse(json);
            // {"message":"Bad"} gives ["Bad"]. A root that is not an object, or one with no usable
            // message, gives an empty list.
            if (!TryGetErrors(doc.RootElement, out var errors))
            {
                var flat = doc.RootElement.ValueKind == JsonValueKind.Object &&
                           doc.RootElement.TryGetProperty("message", out var mEl) ? FirstText(mEl) : null;
                return !string.IsNullOrWhiteSpace(flat) ? [flat] : [];
            }

            return Collect(errors, null);
        }
        catch (JsonException)
        {
            // Only JsonException is caught, so a malformed body reads as having no messages.
            return [];
        }
    }

    /// <summary>Reads the message for one field plus any remaining field-specific messages.</summary>
    public static FieldRead ReadField(string? json, string field)
    {
        if (string.IsNullOrWhiteSpace(json)) return new FieldRead(null, []);
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (!TryGetErrors(doc.RootElement, out var errors))
            {
                var flat = doc.RootElement.ValueKind == JsonValueKind.Object &&
                           doc.RootElement.TryGetProperty("message", out var mEl) ? FirstText(mEl) : null;
                return new FieldRead(null, !string.IsNullOrWhiteSpace(flat) ? [flat] : []);
            }

            string? own = null;
            // The lookup is case-sensitive, which matches Collect's ordinal skip, so the field's
            // own message never also appears in Others.
            if (!string.IsNullOrWhiteSpace(field) && errors.TryGetProperty(field, out var fieldEl))
                own = FirstText(fieldEl);

            // With field "email", {"errors":{"email":["Taken"],"name":"Required"}} gives Field
            // "Taken" and Others ["Required"].
            return new FieldRead(own, Collect(errors, field));
        }
        catch (JsonException)
        {
            return new FieldRead(null, []);
        }
    }

    /// <summary>
    /// Field is null when the field has no message or there is no errors object.
    /// </summary>
    public readonly record struct FieldRead(string? Field, IReadOnlyList<string> Others);

    /// <summary>All non-empty messages in the errors object, optionally skipping one field.</summary>
    private static List<string> Collect(JsonElement errors, string? skipField)
    {
        var all = new List<string>();
        foreach (var prop in errors.EnumerateObject())
        {
            if (skipField is not null && string.Equals(prop.Name, skipField, StringComparison.Ordinal))
                continue;
            // Each non-blank item of an array property is added, so ["a","b"] gives two messages
            // where FirstText would give only "a".
            if (prop.Value.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in prop.Value.EnumerateArray())
                {
                    var msg = FirstText(item);
                    if (!string.IsNullOrWhiteSpace(msg)) all.Add(msg);
                }
            }
            else
            {
                var single = FirstText(prop.Value);
                if (!string.IsNullOrWhiteSpace(single)) all.Add(single);
            }
        }

        return all;
    }

    /// <summary>
    /// An "errors" value that is an array or a string counts as absent, which sends callers to the
    /// "message" fallback.
    /// </summary>
    private static bool TryGetErrors(JsonElement root, out JsonElement errors)
    {
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("errors", out errors) &&
            errors.ValueKind == JsonValueKind.Object)
            return true;

        errors = default;
        return false;
    }

    /// <summary>Message text from a <c>"…"</c> or <c>["…"]</c> value.</summary>
    private static string? FirstText(JsonElement value)
    {
        // A string value is returned even if it is blank, so callers filter blanks. Numbers,
        // objects and arrays with no non-blank string give null.
        if (value.ValueKind == JsonValueKind.String)
            return value.GetString();
        if (value.ValueKind == JsonValueKind.Array)
            foreach (var item in value.EnumerateArray())
                if (item.ValueKind == JsonValueKind.String)
                {
                    var text = item.GetString();
                    if (!string.IsNullOrWhiteSpace(text)) return text;
                }

        return null;
    }
}
