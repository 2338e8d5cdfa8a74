// Stand-in for GenHTTP.Engine.Internal (GenHTTP is not served by NuGet here): the host that runs the
// handler chain as an HTTP/1.1 server, here on Kestrel from the shared framework.
using System.Net;
using System.Text;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace GenHTTP.Engine.Internal;

public static class Host
{
    public static IServerHost Create() => new ServerHost();
}

internal sealed class ServerHost : IServerHost, IServer
{
    private readonly List<IConcernBuilder> _concerns = [];
    private IHandlerBuilder? _handler;
    private IPAddress _address = IPAddress.Loopback;
    private ushort _port = 8080;
    private ILoggerFactory _loggerFactory = NullLoggerFactory.Instance;
    private bool _logRequests;
    private WebApplication? _app;

    public IServer? Instance => _app is null ? null : this;

    public bool Running => _app is not null;

    public IServerHost Handler(IHandlerBuilder handler)
    {
        _handler = handler;
        return this;
    }

    public IServerHost Add(IConcernBuilder concern)
    {
        _concerns.Add(concern);
        return this;
    }

    public IServerHost Bind(IPAddress address, ushort port)
    {
        (_address, _port) = (address, port);
        return this;
    }

    public IServerHost Logging(ILoggerFactory loggerFactory, bool logRequests)
    {
        (_loggerFactory, _logRequests) = (loggerFactory, logRequests);
        return this;
    }

    public async Task StartAsync()
    {
        var handler = (_handler ?? throw new InvalidOperationException("No handler is set")).Build();
        for (var i = _concerns.Count - 1; i >= 0; i--)
            handler = _concerns[i].Build(handler);
        await handler.PrepareAsync(this);

        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.Services.AddSingleton(_loggerFactory);
        builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(_address, _port));
        var app = builder.Build();
        var logger = _loggerFactory.CreateLogger("GenHTTP");
        app.Run(context => ServeAsync(context, handler, logger));
        try
        {
            await app.StartAsync();
        }
        catch
        {
            await app.DisposeAsync();
            throw;
        }

        _app = app;
    }

    public async Task StopAsync()
    {
        var app = _app;
        _app = null;
        if (app is null)
            return;
        await app.StopAsync();
        await app.DisposeAsync();
    }

    private async Task ServeAsync(HttpContext context, IHandler handler, ILogger logger)
    {
        var request = await ReadAsync(context.Request);
        IResponse response;
        try
        {
            response = await handler.HandleAsync(request)
                       ?? Text(request.Respond().Status(ResponseStatus.NotFound), "Not Found").Build();
        }
        catch (ProviderException e)
        {
            var builder = Text(request.Respond().Status(e.Status), e.Message);
            e.Modifications?.Invoke(builder);
            response = builder.Build();
        }
        catch (Exception e)
        {
            logger.LogError(e, "{Method} {Path} failed", request.Header.Method, request.Header.Path);
            response = Text(request.Respond().Status(ResponseStatus.InternalServerError), "Internal Server Error").Build();
        }

        if (_logRequests)
            logger.LogInformation("{Method} {Path} {Status}", request.Header.Method, request.Header.Path, (int)response.Status);

        context.Response.StatusCode = (int)response.Status;
        foreach (var (name, value) in response.Headers)
            context.Response.Headers[name] = value;
        if (response.ContentType is not null)
            context.Response.ContentType = response.ContentType;
        if (response.Content is { } body)
        {
            context.Response.ContentLength = body.Length;
            await context.Response.Body.WriteAsync(body);
        }
    }

    private static ResponseBuilder Text(ResponseBuilder builder, string text)
        => builder.Content(Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8");

    private static async Task<IRequest> ReadAsync(HttpRequest request)
    {
        var query = new List<(string, string)>();
        foreach (var pair in new QueryStringEnumerable(request.QueryString.Value))
            query.Add((pair.DecodeName().ToString(), pair.DecodeValue().ToString()));
        var headers = request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString(), StringComparer.OrdinalIgnoreCase);

        using var body = new MemoryStream();
        await request.Body.CopyToAsync(body);

        var header = new RequestHeader(request.Method, request.Path.Value ?? "/", new RequestQuery(query), new RequestHeaders(headers));
        return new Request(header, body.ToArray());
    }

    private sealed class Request(RequestHeader header, byte[] body) : IRequest
    {
        public RequestHeader Header { get; } = header;

        public bool HasBody => body.Length > 0;

        public RequestBody? GetBody() => HasBody ? new RequestBody(body) : null;
    }
}
