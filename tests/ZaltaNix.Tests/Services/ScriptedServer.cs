using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Refit;
using ZaltaNix.Contracts.Api;

namespace ZaltaNix.Tests.Services;

/// <summary>Answers each request with the next scripted reply and records what was asked.</summary>
internal sealed class ScriptedServer(params (HttpStatusCode Status, string Body)[] replies) : HttpMessageHandler
{
    private int _next;
    private readonly List<(string Path, string Body)> _routes = new();

    public List<(string PathAndQuery, string? Body, HttpMethod Method)> Requests { get; } = new();

    /// <summary>Replies by request path instead of in order, for calls the app makes in parallel.</summary>
    public Dictionary<string, (HttpStatusCode Status, string Body)> ByPath { get; } = new();

    /// <summary>The headers of each request, in the order of <see cref="Requests"/>.</summary>
    public List<HttpRequestHeaders> Headers { get; } = new();

    /// <summary>Each request waits for this before it is recorded and answered, to keep a call in flight.</summary>
    public Task Hold { get; set; } = Task.CompletedTask;

    public static ScriptedServer Json(params string[] bodies) => new(bodies.Select(b => (HttpStatusCode.OK, b)).ToArray());

    /// <summary>Answers the first request whose path starts with <paramref name="path"/> with <paramref name="body"/>, once, ahead of the scripted replies, so paged calls made at the same time each get their own.</summary>
    public ScriptedServer Route(string path, string body)
    {
        lock (Requests)
            _routes.Add((path, body));
        return this;
    }

    public IZaltaNixApi Api() => Api<IZaltaNixApi>();

    /// <summary>The Refit client as the app builds it; <paramref name="front"/> (one of the app's handlers) runs before this server.</summary>
    public T Api<T>(DelegatingHandler? front = null)
    {
        if (front is not null)
            front.InnerHandler = this;
        return RestService.ForGenerated<T>(
            new HttpClient(front ?? (HttpMessageHandler)this) { BaseAddress = new Uri("https://api.test") }, AppSetup.ApiSettings(null!));
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        await Hold;
        var path = request.RequestUri!.PathAndQuery;
        var sent = request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        HttpStatusCode status;
        string body;
        lock (Requests)
        {
            Headers.Add(request.Headers);
            Requests.Add((path, sent, request.Method));
            var route = _routes.FindIndex(r => path.StartsWith(r.Path, StringComparison.Ordinal));
            if (route >= 0)
            {
                (status, body) = (HttpStatusCode.OK, _routes[route].Body);
                _routes.RemoveAt(route);
            }
            else
                (status, body) = ByPath.TryGetValue(request.RequestUri.AbsolutePath, out var routed)
                    ? routed
                    : replies[Math.Min(_next++, replies.Length - 1)];
        }
        return new HttpResponseMessage(status)
        {
            RequestMessage = request,
            Content = new StringContent(body, Encoding.UTF8, "application/json")
        };
    }
}
