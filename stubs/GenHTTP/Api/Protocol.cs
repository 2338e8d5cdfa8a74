// Stand-in for GenHTTP.Api.Protocol (GenHTTP is not served by NuGet here): the request methods and
// response statuses that this program's files name, with their HTTP codes, and the request and
// response members they read.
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
    NoContent = 204,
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
    RequestHeader Header { get; }

    bool HasBody { get; }

    /// <summary>The body, or null when the request has none.</summary>
    RequestBody? GetBody();
}

/// <summary>The request line and header fields: method, path (without the query), query and headers.</summary>
public sealed class RequestHeader(string method, string path, RequestQuery query, RequestHeaders headers)
{
    public string Method { get; } = method;

    public string Path { get; } = path;

    public RequestQuery Query { get; } = query;

    public RequestHeaders Headers { get; } = headers;
}

/// <summary>The decoded query entries in the order they were sent; a key may repeat.</summary>
public sealed class RequestQuery(IReadOnlyList<(string Key, string Value)> entries)
{
    public int Count => entries.Count;

    public (string Key, string Value) GetStringEntry(int index) => entries[index];

    /// <summary>The first value sent under the key, or null when the key is absent.</summary>
    public string? GetEntry(string key)
    {
        foreach (var (k, v) in entries)
        {
            if (k == key)
                return v;
        }

        return null;
    }
}

/// <summary>The header fields, by name, case-insensitively.</summary>
public sealed class RequestHeaders(IReadOnlyDictionary<string, string> fields)
{
    public string? GetEntry(string name) => fields.TryGetValue(name, out var value) ? value : null;

    /// <summary>The value of the named cookie in the Cookie header, or null when it is not sent.</summary>
    public string? GetCookie(string name)
    {
        foreach (var pair in (GetEntry("Cookie") ?? "").Split(';'))
        {
            var at = pair.IndexOf('=');
            if (at > 0 && pair[..at].Trim() == name)
                return pair[(at + 1)..].Trim();
        }

        return null;
    }
}

public sealed class RequestBody(byte[] content)
{
    public Stream AsStream() => new MemoryStream(content, writable: false);
}

/// <summary>The answer to a request.</summary>
public interface IResponse
{
    ResponseStatus Status { get; }

    string? ContentType { get; }

    /// <summary>The body as sent; a concern may replace it (and add headers) on the way out.</summary>
    byte[]? Content { get; set; }

    IDictionary<string, string> Headers { get; }
}

internal sealed class Response(ResponseStatus status, string? contentType, byte[]? content) : IResponse
{
    public ResponseStatus Status { get; } = status;

    public string? ContentType { get; } = contentType;

    public byte[]? Content { get; set; } = content;

    public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}

/// <summary>Builds a response: 200 without a body unless set otherwise.</summary>
public sealed class ResponseBuilder
{
    private ResponseStatus _status = ResponseStatus.OK;
    private string? _contentType;
    private byte[]? _content;

    public ResponseBuilder Status(ResponseStatus status)
    {
        _status = status;
        return this;
    }

    public ResponseBuilder Content(byte[] content, string contentType)
    {
        _content = content;
        _contentType = contentType;
        return this;
    }

    public IResponse Build() => new Response(_status, _contentType, _content);
}

public static class RequestExtensions
{
    public static ResponseBuilder Respond(this IRequest request) => new();
}

/// <summary>A media type a response declares.</summary>
public sealed record ContentType(string MediaType)
{
    public static readonly ContentType ApplicationJson = new("application/json");
}

/// <summary>
/// Thrown by a handler to answer with its status and its message as plain text; the modifications
/// may set other content.
/// </summary>
public class ProviderException(ResponseStatus status, string message, Action<ResponseBuilder>? modifications = null)
    : Exception(message)
{
    public ResponseStatus Status { get; } = status;

    public Action<ResponseBuilder>? Modifications { get; } = modifications;
}
