/*
 * Defines attribute key names for exported logs and builds a dictionary from optional values,
 * skipping blank ones. OpenTelemetryIdentityLogProcessor checks the same category key before
 * adding a category.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Helpers.OpenTelemetry;

public static class OpenTelemetryLogBridge
{
    public const string CodeFilepathKey = "code.filepath";
    public const string CodeFunctionKey = "code.function";
    public const string AppScreenNameKey = "app.screen.name";

    /// <summary>ILogger category key (no explicit OTel convention).</summary>
    public const string LogCategoryKey = "zaltanix.log.category";

    public const string ErrorTypeKey = "error.type";

    /// <summary>
    /// Uses Warning and above, the same threshold the bootstrap's filter applies to the
    /// OpenTelemetry provider.
    /// </summary>
    public static bool ShouldExport(LogLevel level) => level >= LogLevel.Warning;

    public static Dictionary<string, string> Attributes(
        string? category = null,
        string? filePath = null,
        string? function = null,
        string? screenName = null,
        string? errorType = null)
    {
        // The ordinal comparer means keys match exactly. For example, Attributes(category: "Sync",
        // function: " ") returns only zaltanix.log.category = "Sync".
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        if (!string.IsNullOrWhiteSpace(filePath))
            map[CodeFilepathKey] = filePath;
        if (!string.IsNullOrWhiteSpace(function))
            map[CodeFunctionKey] = function;
        if (!string.IsNullOrWhiteSpace(category))
            map[LogCategoryKey] = category;
        if (!string.IsNullOrWhiteSpace(screenName))
            map[AppScreenNameKey] = screenName;
        if (!string.IsNullOrWhiteSpace(errorType))
            map[ErrorTypeKey] = errorType;
        return map;
    }
}
