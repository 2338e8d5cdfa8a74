/*
 * Sets the Authorization header on outgoing HTTP requests. Log bulk uploads get a fixed Basic
 * credential. Other requests get the stored API token as a Bearer value, unless they target the
 * login, registration, password reset or team domain endpoints. Requests with no URI, or sent
 * while no token is stored, go out unchanged.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

public sealed class AuthHeaderHandler : DelegatingHandler
{
    private readonly ISettingsService _settings;

    public AuthHeaderHandler(ISettingsService settings)
    {
        _settings = settings;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The upload test comes first, so a log upload never carries the user's token even when
        // one is stored.
        if (IsLogBulkUpload(request.RequestUri))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue(
                "Basic",
                SwiftyBeaverConfiguration.BasicCredentialsBase64);
        }
        else if (!IsAuthenticationEndpoint(request.RequestUri) && _settings.HasApiToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _settings.ApiToken);
        }

        return await base.SendAsync(request, cancellationToken);
    }

    private static bool IsLogBulkUpload(Uri? uri)
    {
        if (uri == null)
            return false;

        return uri.AbsolutePath.Contains("/api/app/logs/bulk-upload", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsAuthenticationEndpoint(Uri? uri)
    {
        if (uri == null)
            return false;

        // Lower-casing with ordinal matching makes the test case-insensitive; a path containing
        // one of these fragments anywhere matches.
        var path = uri.AbsolutePath.ToLowerInvariant();
        return path.Contains("/api/app/login", StringComparison.Ordinal)
               || path.Contains("/api/team-domains/check", StringComparison.Ordinal)
               || path.Contains("/api/app/register", StringComparison.Ordinal)
               || path.Contains("/api/app/forgot-password", StringComparison.Ordinal);
    }
}
