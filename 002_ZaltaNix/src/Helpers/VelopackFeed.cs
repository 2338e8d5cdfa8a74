/*
 * Maps an update channel name to its feed base URI. A blank or unknown name falls back to beta.
 * "stable", "release" and "production" map to stable, after trimming and in any case.
 */
namespace ZaltaNix.Helpers;

public static class VelopackFeed
{
    public const string BetaBaseUri = "https://updates.example/windows/beta";
    public const string StableBaseUri = "https://updates.example/windows/stable";

    public const string ChannelBeta = "beta";
    public const string ChannelStable = "stable";

    public static string NormalizeChannel(string? channel)
    {
        if (string.IsNullOrWhiteSpace(channel))
            return ChannelBeta;

        var normalized = channel.Trim().ToLowerInvariant();
        return normalized switch
        {
            ChannelStable or "release" or "production" => ChannelStable,
            _ => ChannelBeta
        };
    }

    public static string BaseUriForChannel(string? channel) =>
        NormalizeChannel(channel) == ChannelStable ? StableBaseUri : BetaBaseUri;
}
