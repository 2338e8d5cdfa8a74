// Stand-in for GenHTTP.Api.Infrastructure (GenHTTP is not served by NuGet here).
namespace GenHTTP.Api.Infrastructure;

/// <summary>The server that hosts the handlers.</summary>
public interface IServer
{
    bool Running { get; }
}
