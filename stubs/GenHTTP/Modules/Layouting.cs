// Stand-in for GenHTTP.Modules.Layouting (GenHTTP is not served by NuGet here): a layout asks its
// handlers in turn, the index one first for the root path.
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Modules.Layouting;

public static class Layout
{
    public static LayoutBuilder Create() => new();
}

public sealed class LayoutBuilder : IHandlerBuilder
{
    private readonly List<IHandlerBuilder> _handlers = [];
    private IHandlerBuilder? _index;

    /// <summary>Adds a handler that gets every request the ones added before it left unanswered.</summary>
    public LayoutBuilder Add(IHandlerBuilder handler)
    {
        _handlers.Add(handler);
        return this;
    }

    /// <summary>Sets the handler asked first for the root path.</summary>
    public LayoutBuilder Index(IHandlerBuilder handler)
    {
        _index = handler;
        return this;
    }

    public IHandler Build() => new LayoutHandler(_index?.Build(), [.. _handlers.Select(h => h.Build())]);

    private sealed class LayoutHandler(IHandler? index, IReadOnlyList<IHandler> handlers) : IHandler
    {
        public async ValueTask PrepareAsync(IServer server)
        {
            if (index is not null)
                await index.PrepareAsync(server);
            foreach (var handler in handlers)
                await handler.PrepareAsync(server);
        }

        public async ValueTask<IResponse?> HandleAsync(IRequest request)
        {
            if (index is not null && request.Header.Path == "/" && await index.HandleAsync(request) is { } root)
                return root;
            foreach (var handler in handlers)
            {
                if (await handler.HandleAsync(request) is { } response)
                    return response;
            }

            return null;
        }
    }
}
