using System.Net;
using Refit;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>
/// Status and JSON body for the presentation web bridge's CRM query endpoint
/// (<c>POST zaltanix/api/crm/query</c>), in the (Status, Result) form
/// <c>PresentationWebJsonError.RespondJson</c> sends.
/// </summary>
internal static class CrmQueryBridge
{
    public static (int Status, object Result) MissingProvider() =>
        (400, new { error = "crm_not_connected", message = "No CRM is connected for this team." });

    public static (int Status, object Result) MissingSoql() =>
        (400, new { error = "soql is required" });

    /// <summary>
    /// Server answers keep their meaning: a rejected sign-in is 401, a rejected query 400 (with
    /// the server's body as detail), an unavailable service 503; a request that never reached the
    /// server is 503; anything else is 500.
    /// </summary>
    public static (int Status, object Result) MapException(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);
        if (exception is ApiException api)
        {
            var status = api.StatusCode switch
            {
                HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => 401,
                HttpStatusCode.BadRequest or HttpStatusCode.UnprocessableEntity => 400,
                HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout or HttpStatusCode.RequestTimeout => 503,
                _ => 500,
            };
            return (status, new { error = "crm_query_failed", status = (int)api.StatusCode, detail = api.Content ?? api.Message });
        }

        if (NonFatalNetworkException.Is(exception))
            return (503, new { error = "network_unavailable", detail = exception.Message });

        return (500, new { error = "crm_query_failed", detail = exception.Message });
    }
}
