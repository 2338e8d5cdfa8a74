/*
 * Names the nine context fields shared by LogContext's dictionaries and the provider. IsContextKey
 * decides which scope entries count as context and which state entries are kept out of the state
 * field.
 */
namespace ZaltaNix.Helpers.Logging;

public static class LogContextKeys
{
    public const string ScreenName = "ScreenName";
    public const string DeviceSessionUuid = "DeviceSessionUuid";
    public const string PresentationId = "PresentationId";
    public const string LrEventId = "LrEventId";
    public const string LrAttendeeId = "LrAttendeeId";
    public const string UserContactId = "UserContactId";
    public const string ErrorCode = "ErrorCode";
    public const string ErrorDomain = "ErrorDomain";
    public const string DurationMs = "DurationMs";

    /// <summary>
    /// An exact, case-sensitive match against the nine names.
    /// </summary>
    public static bool IsContextKey(string key)
    {
        return key is ScreenName or DeviceSessionUuid or PresentationId or LrEventId
            or LrAttendeeId or UserContactId or ErrorCode or ErrorDomain or DurationMs;
    }
}
