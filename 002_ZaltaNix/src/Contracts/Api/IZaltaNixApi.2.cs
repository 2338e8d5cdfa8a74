/*
 * Declares the HTTP endpoints of the ZaltaNix server as a Refit interface, so Refit generates the
 * client that sends each request. Authentication, registration, session and user calls return
 * ApiResponse<dynamic> or IApiResponse<dynamic>, so callers read the status and an untyped body.
 * CRM reads return typed results that CrmDataService pages through.
 */
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using Refit;

namespace ZaltaNix.Contracts.Api;

public interface IZaltaNixApi
{
    [Post("/v1/authenticate")]
    Task<ApiResponse<dynamic>> GetUserTeamAsync([Body] ZaltaNix.Models.Requests.AuthenticateRequest request);

    [Post("/v1/register")]
    Task<ApiResponse<dynamic>> RegisterAccountAsync([Body] ZaltaNix.Models.Requests.RegisterAccountRequest request);

    [Get("/auth0")]
    Task<ApiResponse<dynamic>> GetAuth0LoginInfoAsync(CancellationToken cancellationToken = default);

    [Get("/auth0/challenge")]
    Task<ApiResponse<dynamic>> GetAuth0MfaChallengeAsync(CancellationToken cancellationToken = default);

    [Post("/auth0/login")]
    Task<ApiResponse<dynamic>> Auth0LoginAsync([Body] ZaltaNix.Models.Requests.Auth0LoginRequest request, CancellationToken cancellationToken = default);

    [Post("/device-session")]
    Task<IApiResponse<dynamic>> StartSessionAsync([WrapsRequestBody] Models.Requests.SessionStartRequest request);

    [Post("/device-session/{id}/{status}")]
    Task<ApiResponse<dynamic>> ChangeSessionStateAsync([WrapsRequestBody] Models.Requests.SessionChangeStateRequest request);

    [Post("/sessions/{id}/substitute")]
    Task<ApiResponse<dynamic>> SubstituteSessionAsync([WrapsRequestBody] Models.Requests.SessionSubstituteRequest request);

    [Get("/user")]
    Task<ApiResponse<dynamic>> GetCurrentUserAsync();

    /// <summary>
    /// Multipart sends the request object as multipart form content instead of a JSON body.
    /// </summary>
    [Multipart]
    [Post("/auth0/delete-salesforce-stub-connection")]
    Task<ApiResponse<dynamic>> DeleteSalesforceStubConnectionAsync(ZaltaNix.Models.Requests.DeleteSalesforceStubConnectionRequest request, CancellationToken cancellationToken = default);

    [Get("/mds/codes")]
    Task<IApiResponse<dynamic>> GetMdsCodesAsync();

    /// <summary>
    /// The nullable typed result lets callers tell an empty body apart from a parsed status.
    /// </summary>
    [Get("/crm/currency-status")]
    Task<CurrencyStatusResultContract?> GetCrmCurrencyStatusAsync();

    [Post("/crm/currency-status")]
    Task<CurrencyStatusResultContract?> PushCurrencyStatusAsync([WrapsRequestBody] PushCurrencyStatusRequest request);

    [Get("/{provider}/crm-object/{objectType}/{id}")]
    Task<CrmObjectResponse> GetCrmObjectAsync(string provider, string objectType, string id);

    /// <summary>
    /// Only provider fills a route placeholder, so min, startAt and limit go as query values; min
    /// is the id of the last record already received and startAt the stored sync watermark, and the
    /// sync callers leave limit at 0.
    /// </summary>
    [Get("/{provider}/account")]
    Task<List<CrmAccountResponse>> GetCrmAccountsAsync(string provider, string? min, long startAt, int limit = 0);

    [Get("/{provider}/person-account")]
    Task<List<CrmAccountResponse>> GetCrmPersonAccountsAsync(string provider, string? min, long startAt, int limit = 0);

    [Get("/{provider}/contact")]
    Task<List<CrmContactResponse>> GetCrmContactsAsync(string provider, string? min, long startAt, int limit = 0);

    [Get("/{provider}/address")]
    Task<List<CrmAddressResponse>> GetCrmAddressesAsync(string provider, string? min, long startAt, int limit = 0);

    [Get("/{provider}/user")]
    Task<List<CrmUserResponse>> GetCrmUsersAsync(string provider, string? min, long startAt, int limit = 0);

    [Get("/oauth/tokens")]
    Task<List<OAuthTokenResponse>> GetOAuthTokensAsync(CancellationToken ct = default);

    /// <summary>
    /// Hands back the raw response so the caller can stream the image bytes; the caller owns the
    /// message and disposes it.
    /// </summary>
    [Get("/files/team-banner.png")]
    Task<HttpResponseMessage> DownloadTeamBannerAsync(CancellationToken cancellationToken = default);
}
