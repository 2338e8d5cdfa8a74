/*
 * Holds nine optional identifiers for log entries, built with initializers or the factory helpers
 * and combined through Merge, where the newer context's set fields win. ToScopeDictionary emits
 * only the set fields, under LogContextKeys names, which is the shape used both for logger scopes
 * and for the JSON ctx field. Every property is init-only.
 */
namespace ZaltaNix.Helpers.Logging;

/// <summary>
/// Structured identifiers merged into every forensic log entry.
/// </summary>
public sealed class LogContext
{
    public string? ScreenName { get; init; }
    public string? DeviceSessionUuid { get; init; }
    public int? PresentationId { get; init; }
    public int? LrEventId { get; init; }
    public string? LrAttendeeId { get; init; }
    public int? UserContactId { get; init; }
    public int? ErrorCode { get; init; }
    public string? ErrorDomain { get; init; }
    public int? DurationMs { get; init; }

    /// <summary>
    /// True only when all nine fields are null. Callers check it to skip pushing or emitting a
    /// context.
    /// </summary>
    public bool IsEmpty =>
        ScreenName is null &&
        DeviceSessionUuid is null &&
        PresentationId is null &&
        LrEventId is null &&
        LrAttendeeId is null &&
        UserContactId is null &&
        ErrorCode is null &&
        ErrorDomain is null &&
        DurationMs is null;

    /// <summary>
    /// Fields set in other override this instance and unset ones fall back to it. For example,
    /// {ScreenName "Home", PresentationId 5} merged with {PresentationId 7} gives "Home" and 7.
    /// When either side is empty, the other instance is returned without copying.
    /// </summary>
    public LogContext Merge(LogContext? other)
    {
        if (other is null || other.IsEmpty) return this;
        if (IsEmpty) return other;
        return new LogContext
        {
            ScreenName = other.ScreenName ?? ScreenName,
            DeviceSessionUuid = other.DeviceSessionUuid ?? DeviceSessionUuid,
            PresentationId = other.PresentationId ?? PresentationId,
            LrEventId = other.LrEventId ?? LrEventId,
            LrAttendeeId = other.LrAttendeeId ?? LrAttendeeId,
            UserContactId = other.UserContactId ?? UserContactId,
            ErrorCode = other.ErrorCode ?? ErrorCode,
            ErrorDomain = other.ErrorDomain ?? ErrorDomain,
            DurationMs = other.DurationMs ?? DurationMs
        };
    }

    /// <summary>
    /// The exception's HResult becomes the code and its full type name becomes the domain.
    /// </summary>
    public static LogContext FromException(Exception ex) => new()
    {
        ErrorCode = ex.HResult,
        ErrorDomain = ex.GetType().FullName
    };

    public static LogContext WithDuration(long elapsedMs) => new()
    {
        DurationMs = elapsedMs > int.MaxValue ? int.MaxValue : (int)elapsedMs
    };

    public static LogContext WithScreen(string screenName) => new() { ScreenName = screenName };

    /// <summary>
    /// Only non-null fields get a key, so an empty context gives an empty dictionary.
    /// </summary>
    public Dictionary<string, object?> ToScopeDictionary()
    {
        var dict = new Dictionary<string, object?>(StringComparer.Ordinal);
        if (ScreenName is not null) dict[LogContextKeys.ScreenName] = ScreenName;
        if (DeviceSessionUuid is not null) dict[LogContextKeys.DeviceSessionUuid] = DeviceSessionUuid;
        if (PresentationId is not null) dict[LogContextKeys.PresentationId] = PresentationId;
        if (LrEventId is not null) dict[LogContextKeys.LrEventId] = LrEventId;
        if (LrAttendeeId is not null) dict[LogContextKeys.LrAttendeeId] = LrAttendeeId;
        if (UserContactId is not null) dict[LogContextKeys.UserContactId] = UserContactId;
        if (ErrorCode is not null) dict[LogContextKeys.ErrorCode] = ErrorCode;
        if (ErrorDomain is not null) dict[LogContextKeys.ErrorDomain] = ErrorDomain;
        if (DurationMs is not null) dict[LogContextKeys.DurationMs] = DurationMs;
        return dict;
    }

    public Dictionary<string, object?> ToJsonObject()
    {
        return ToScopeDictionary();
    }
}
