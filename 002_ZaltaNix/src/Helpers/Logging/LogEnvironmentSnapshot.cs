/*
 * Immutable record of platform, device, session and user context, flattened by ToJsonObject into a
 * dictionary with camelCase keys.
 */
namespace ZaltaNix.Helpers.Logging;

public sealed record LogEnvironmentSnapshot(
    string Platform,
    string OsVersion,
    string DeviceModel,
    string DeviceFamily,
    string? AppVersion,
    string? BuildNumber,
    string Locale,
    string SessionId,
    string? AppId,
    int? UserId,
    int? TeamId,
    string ConnectionType,
    string? PublicIp)
{
    /// <summary>
    /// The seven non-nullable fields are always written, even when empty. Each nullable field is
    /// left out entirely when null instead of being written as null; for example, a null UserId
    /// produces no "userId" key.
    /// </summary>
    public Dictionary<string, object?> ToJsonObject()
    {
        var payload = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["platform"] = Platform,
            ["osVersion"] = OsVersion,
            ["deviceModel"] = DeviceModel,
            ["deviceFamily"] = DeviceFamily,
            ["locale"] = Locale,
            ["sessionId"] = SessionId,
            ["connectionType"] = ConnectionType,
        };

        if (AppVersion is not null)
        {
            payload["appVersion"] = AppVersion;
        }

        if (BuildNumber is not null)
        {
            payload["buildNumber"] = BuildNumber;
        }

        if (AppId is not null)
        {
            payload["appId"] = AppId;
        }

        if (UserId.HasValue)
        {
            payload["userId"] = UserId;
        }

        if (TeamId.HasValue)
        {
            payload["teamId"] = TeamId;
        }

        if (PublicIp is not null)
        {
            payload["publicIp"] = PublicIp;
        }

        return payload;
    }
}
