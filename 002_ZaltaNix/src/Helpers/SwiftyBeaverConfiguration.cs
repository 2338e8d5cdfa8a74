using System.IO;
using System.Text;
using Microsoft.Extensions.Configuration;
using ZaltaNix.Helpers.Configuration;

namespace ZaltaNix.Helpers;

/// <summary>
/// Credentials for the log bulk upload (<c>/api/app/logs/bulk-upload</c>), which takes HTTP Basic
/// auth with a SwiftyBeaver app id and secret instead of the user's token. The values come from
/// the <c>SwiftyBeaver</c> section (<c>AppId</c>, <c>AppSecret</c>) of appsettings.json next to the
/// executable, overlaid by the local appsettings.Secrets.json; none are built in.
/// </summary>
public static class SwiftyBeaverConfiguration
{
    public const string SectionName = "SwiftyBeaver";

    private static readonly Lazy<string> Credentials = new(() =>
    {
        try
        {
            var baseDir = AppContext.BaseDirectory;
            var config = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(baseDir, "appsettings.json"), optional: true, reloadOnChange: false)
                .AddZaltaNixSecretsJson(baseDir)
                .Build();
            return Encode(config[$"{SectionName}:AppId"], config[$"{SectionName}:AppSecret"]);
        }
        catch
        {
            // A malformed settings file leaves the upload without credentials; the server then
            // rejects it and the logs stay queued locally.
            return string.Empty;
        }
    });

    /// <summary>Base64 of "appId:appSecret"; empty when either value is not configured.</summary>
    public static string BasicCredentialsBase64 => Credentials.Value;

    internal static string Encode(string? appId, string? appSecret) =>
        string.IsNullOrWhiteSpace(appId) || string.IsNullOrWhiteSpace(appSecret)
            ? string.Empty
            : Convert.ToBase64String(Encoding.UTF8.GetBytes($"{appId.Trim()}:{appSecret.Trim()}"));
}
