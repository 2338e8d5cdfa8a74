/*
 * Builds GenHTTP JSON responses for the presentation web API. Errors are wrapped as an object with
 * a single error field. Result bodies are serialized as given, and integer status codes are mapped
 * to GenHTTP statuses.
 */
using System.Text.Json;
using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.IO;

namespace ZaltaNix.Services;

/// <summary>
/// Serializes presentation API errors as JSON responses.
/// </summary>
internal static class PresentationWebJsonError
{
  public const string EventNotFound = "event not found";
  public const string InvalidEventId = "event_id must be a valid integer";

  public static string Serialize(string error)
  {
    return JsonSerializer.Serialize(new { error });
  }

  public static IResponse Respond(IRequest request, ResponseStatus status, string error)
  {
    return request.Respond().Status(status)
      .Content(Serialize(error), ContentType.ApplicationJson)
      .Build();
  }

  /// <summary>
  /// Unpacks a (status, result) pair, as a mapping step would produce, into the integer overload.
  /// </summary>
  public static IResponse RespondJson(IRequest request, (int Status, object Result) mapped)
  {
    return RespondJson(request, mapped.Status, mapped.Result);
  }

  public static IResponse RespondJson(IRequest request, int status, object body)
  {
    return request.Respond().Status(StatusFromCode(status))
      .Content(JsonSerializer.Serialize(body), ContentType.ApplicationJson)
      .Build();
  }

  /// <summary>
  /// Only 200, 400, 401 and 503 are mapped; any other code, such as 404, becomes
  /// InternalServerError.
  /// </summary>
  private static ResponseStatus StatusFromCode(int status) => status switch
  {
    200 => ResponseStatus.OK,
    400 => ResponseStatus.BadRequest,
    401 => ResponseStatus.Unauthorized,
    503 => ResponseStatus.ServiceUnavailable,
    _ => ResponseStatus.InternalServerError
  };
}
