// Stand-in for GenHTTP.Api.Infrastructure (GenHTTP is not served by NuGet here): the server and the
// host that configures, starts and stops it, as this program's files use them.
using System.Net;
using GenHTTP.Api.Content;
using Microsoft.Extensions.Logging;

namespace GenHTTP.Api.Infrastructure;

/// <summary>The server that hosts the handlers.</summary>
public interface IServer
{
    bool Running { get; }
}

/// <summary>
/// Configures a server (its handler, the concerns wrapping it, the endpoint and logging), starts
/// and stops it. Instance is the running server, or null while it is not started.
/// </summary>
public interface IServerHost
{
    IServer? Instance { get; }

    IServerHost Handler(IHandlerBuilder handler);

    /// <summary>Wraps the handler in a concern; the first one added sees each request first.</summary>
    IServerHost Add(IConcernBuilder concern);

    IServerHost Bind(IPAddress address, ushort port);

    /// <summary>Handler failures are logged through the factory, and every request too when asked.</summary>
    IServerHost Logging(ILoggerFactory loggerFactory, bool logRequests);

    Task StartAsync();

    Task StopAsync();
}
