// Stand-in for GenHTTP.Api.Content (GenHTTP is not served by NuGet here): handlers and the concerns
// that wrap them, as this program's files use them.
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Api.Content;

/// <summary>Answers a request, or returns null when it has nothing for it.</summary>
public interface IHandler
{
    ValueTask PrepareAsync(IServer server);

    ValueTask<IResponse?> HandleAsync(IRequest request);
}

/// <summary>A handler that wraps another one (its content) and may answer in its place.</summary>
public interface IConcern : IHandler
{
    IHandler Content { get; }
}

/// <summary>Makes a handler.</summary>
public interface IHandlerBuilder
{
    IHandler Build();
}

/// <summary>Makes the concern that wraps a given content.</summary>
public interface IConcernBuilder
{
    IConcern Build(IHandler content);
}

