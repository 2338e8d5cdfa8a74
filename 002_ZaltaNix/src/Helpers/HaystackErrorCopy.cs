using System.Net;
using System.Text.Json;
using Refit;

namespace ZaltaNix.Helpers;

/// <summary>
/// Maps Haystack/P3 API failures to friendly UI copy.
/// </summary>
public static class HaystackErrorCopy
{
    public const string Unexpected =
        "An unexpected error occurred. Please try again.";

    /// <summary>
    /// A 422 prefers the first validation message and a 403 prefers the body's message; other
    /// statuses use the body message only for 400, 401 and 5xx, and otherwise the fixed copy per
    /// status.
    /// </summary>
    public static string FromException(Exception exception)
    {
        if (exception is ApiException api)
        {
            var status = (int)api.StatusCode;
            var body = api.Content;

            // If no validation text is found, a 422 still falls through to the general message
            // check below.
            if (status == 422)
            {
                var validation = FirstValidationMessage(body);
                if (!string.IsNullOrWhiteSpace(validation))
                    return FriendlyApiMessage(validation);
            }

            if (status == 403)
            {
                var forbidden = TryApiMessage(body);
                if (!string.IsNullOrWhiteSpace(forbidden))
                    return FriendlyApiMessage(forbidden);
            }

            var parsed = TryApiMessage(body);
            // The pattern groups as (>= 500 or 400 or 401) and then requires a message; 404 and
            // 429 always get the fixed copy.
            if (status is >= 500 or 400 or 401 &&
                !string.IsNullOrWhiteSpace(parsed))
                return FriendlyApiMessage(parsed);

            return HttpStatusMessage(status);
        }

        // Timeouts outside Refit read as 408 so the user sees the same copy as a server timeout.
        if (HttpResiliencePolicy.IsTimeout(exception))
            return HttpStatusMessage((int)HttpStatusCode.RequestTimeout);

        return Unexpected;
    }

    /// <summary>
    /// 500 to 504 have their own text; other 5xx share the 500 copy, and unknown codes get a
    /// generic one.
    /// </summary>
    public static string HttpStatusMessage(int statusCode) => statusCode switch
    {
        400 => "We couldn't process your question. Please try a different question or email support@helpdesk.example for help.",
        401 => "Your session has expired. Please log in again.",
        403 => "You don't have permission to use the AI Assistant. Please contact your administrator.",
        404 => "The AI service is unavailable. Please try again later.",
        408 => "Your request took too long. Please try again.",
        422 => "Please try your question again.",
        429 => "Too many requests. Please wait a moment and try again.",
        500 => "The AI service encountered an error. Please try again in a few moments.",
        502 => "The AI service is temporarily unavailable. Please try again in a few moments.",
        503 => "The AI service is undergoing maintenance. Please try again later.",
        504 => "The AI service is not responding. Please try again in a few moments.",
        > 500 and < 600 => "The AI service encountered an error. Please try again in a few moments.",
        _ => "The AI service is temporarily unavailable. Please try again later."
    };

    public static string HttpStatusMessage(HttpStatusCode statusCode)
        => HttpStatusMessage((int)statusCode);

    /// <summary>
    /// Keyword checks run on the original message, not the renamed one, so they stay insensitive to
    /// the rename. The first match wins, in the order shown.
    /// </summary>
    public static string FriendlyApiMessage(string message)
    {
        // Only the two exact casings are replaced; "HAYSTACK" passes through unchanged.
        var normalized = message.Replace("Haystack", "AI Assistant", StringComparison.Ordinal)
            .Replace("haystack", "AI Assistant", StringComparison.Ordinal);

        if (ContainsAny(message, "no presentations", "not indexed"))
            return "No content is available for searching. Please contact your administrator to enable AI search for your content.";

        if (ContainsAny(message, "not enabled", "disabled"))
            return "The AI Assistant is not enabled for your account. Please contact your administrator.";

        if (ContainsAny(message, "permission", "authorized"))
            return "You don't have permission to use the AI Assistant. Please contact your administrator.";

        if (message.Contains("question", StringComparison.OrdinalIgnoreCase) &&
            message.Contains("required", StringComparison.OrdinalIgnoreCase))
            return "Please enter a question.";

        return normalized;
    }

    /// <summary>
    /// Returns the first non-blank string found under "errors", whether as an array entry or a
    /// plain string; without an "errors" object it falls back to a top-level "message". Malformed
    /// JSON gives null.
    /// </summary>
    public static string? FirstValidationMessage(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;

        try
        {
            using var doc = JsonDocument.Parse(json);
            // Also covers a root that is not an object: TryGetProperty throws
            // InvalidOperationException there, which the JsonException catch does not handle.
            if (doc.RootElement.ValueKind != JsonValueKind.Object ||
                !doc.RootElement.TryGetProperty("errors", out var errors) ||
                errors.ValueKind != JsonValueKind.Object)
                return TryApiMessage(json);

            foreach (var prop in errors.EnumerateObject())
            {
                if (prop.Value.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in prop.Value.EnumerateArray())
                    {
                        if (item.ValueKind == JsonValueKind.String)
                        {
                            var text = item.GetString();
                            if (!string.IsNullOrWhiteSpace(text))
                                return text;
                        }
                    }
                }
                else if (prop.Value.ValueKind == JsonValueKind.String)
                {
                    var text = prop.Value.GetString();
                    if (!string.IsNullOrWhiteSpace(text))
                        return text;
                }
            }
        }
        catch (JsonException)
        {
        }

        return null;
    }

    private static string? TryApiMessage(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;

        try
        {
            using var document = JsonDocument.Parse(json);
            // Checks for an object root first, so an array or scalar body returns null instead of
            // throwing.
            if (document.RootElement.ValueKind == JsonValueKind.Object &&
                document.RootElement.TryGetProperty("message", out var message) &&
                message.ValueKind == JsonValueKind.String)
                return message.GetString();
        }
        catch (JsonException)
        {
        }

        return null;
    }

    private static bool ContainsAny(string message, string a, string b)
        => message.Contains(a, StringComparison.OrdinalIgnoreCase) ||
           message.Contains(b, StringComparison.OrdinalIgnoreCase);
}
