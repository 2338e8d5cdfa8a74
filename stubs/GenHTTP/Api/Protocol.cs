// Stand-in for GenHTTP.Api.Protocol (GenHTTP is not served by NuGet here): the request methods and
// response statuses that this program's files name, with their HTTP codes.
namespace GenHTTP.Api.Protocol;

public enum RequestMethod
{
    GET,
    POST,
    PUT,
    DELETE
}

public enum ResponseStatus
{
    OK = 200,
    BadRequest = 400,
    Unauthorized = 401,
    NotFound = 404,
    UnprocessableEntity = 422,
    UnprocessableContent = 422,
    InternalServerError = 500,
    ServiceUnavailable = 503
}

/// <summary>An incoming request.</summary>
public interface IRequest
{
}

/// <summary>The answer to a request.</summary>
public interface IResponse
{
}
