/*
 * Refit client that starts a user's CRM contact sync and then polls its status; userId fills the
 * route segment.
 */
using System.Threading;
using System.Threading.Tasks;
using ZaltaNix.Models.Responses;
using Refit;

namespace ZaltaNix.Services;

/// <summary>Contact list POST <c>.../crm/sync</c> and GET <c>.../crm/sync/status</c>.</summary>
public interface IUserContactCrmSyncApi
{
    /// <summary>
    /// Refit sends startAt as a query parameter, and no response body is read.
    /// </summary>
    [Post("/api/users/{userId}/v4/crm/sync")]
    Task StartAsync(int userId, [Query] long startAt, CancellationToken cancellationToken);

    /// <summary>
    /// Refit deserializes the response into the status object.
    /// </summary>
    [Get("/api/users/{userId}/v4/crm/sync/status")]
    Task<UserContactCrmSyncStatusResponse> StatusAsync(int userId, CancellationToken cancellationToken);
}
