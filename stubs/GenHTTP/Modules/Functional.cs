// Stand-in for GenHTTP.Modules.Functional (GenHTTP is not served by NuGet here): routes answered by
// inline functions, matched by method and path; ":name" segments are passed to the function's
// parameter of that name.
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Reflection;

namespace GenHTTP.Modules.Functional;

public static class Inline
{
    public static InlineBuilder Create() => new();
}

public sealed class InlineBuilder : IHandlerBuilder
{
    private readonly List<(RequestMethod? Method, string[] Segments, Delegate Function)> _routes = [];

    public InlineBuilder Get(string path, Delegate function) => On(RequestMethod.GET, path, function);

    public InlineBuilder Post(string path, Delegate function) => On(RequestMethod.POST, path, function);

    public InlineBuilder Put(string path, Delegate function) => On(RequestMethod.PUT, path, function);

    public InlineBuilder Delete(string path, Delegate function) => On(RequestMethod.DELETE, path, function);

    /// <summary>Answers the path whatever the request method.</summary>
    public InlineBuilder Any(string path, Delegate function) => On(null, path, function);

    private InlineBuilder On(RequestMethod? method, string path, Delegate function)
    {
        _routes.Add((method, path.Split('/', StringSplitOptions.RemoveEmptyEntries), function));
        return this;
    }

    public IHandler Build() => new InlineHandler([.. _routes]);

    /// <summary>The first route whose method and path match answers; no match leaves the request to the next handler.</summary>
    private sealed class InlineHandler(IReadOnlyList<(RequestMethod? Method, string[] Segments, Delegate Function)> routes) : IHandler
    {
        public ValueTask PrepareAsync(IServer server) => ValueTask.CompletedTask;

        public async ValueTask<IResponse?> HandleAsync(IRequest request)
        {
            var segments = request.Header.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            foreach (var (method, pattern, function) in routes)
            {
                if (method is { } m && !m.ToString().Equals(request.Header.Method, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (Match(pattern, segments) is { } arguments)
                    return await MethodInvoker.InvokeAsync(function, request, arguments);
            }

            return null;
        }

        private static Dictionary<string, string>? Match(string[] pattern, string[] segments)
        {
            if (pattern.Length != segments.Length)
                return null;
            var arguments = new Dictionary<string, string>();
            for (var i = 0; i < pattern.Length; i++)
            {
                if (pattern[i].StartsWith(':'))
                    arguments[pattern[i][1..]] = segments[i];
                else if (!pattern[i].Equals(segments[i], StringComparison.OrdinalIgnoreCase))
                    return null;
            }

            return arguments;
        }
    }
}
