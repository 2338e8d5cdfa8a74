using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Refit;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Serialization;

namespace ZaltaNix.Tests.Services;

/// <summary>Answers each request with the next scripted reply and records what was asked.</summary>
internal sealed class ScriptedServer(params (HttpStatusCode Status, string Body)[] replies) : HttpMessageHandler
{
    private int _next;

    public List<(string PathAndQuery, string? Body, HttpMethod Method)> Requests { get; } = new();

    /// <summary>Replies by request path instead of in order, for calls the app makes in parallel.</summary>
    public Dictionary<string, (HttpStatusCode Status, string Body)> ByPath { get; } = new();

    /// <summary>The headers of each request, in the order of <see cref="Requests"/>.</summary>
    public List<HttpRequestHeaders> Headers { get; } = new();

    public static ScriptedServer Json(params string[] bodies) => new(bodies.Select(b => (HttpStatusCode.OK, b)).ToArray());

    public IZaltaNixApi Api() => Api<IZaltaNixApi>();

    /// <summary>The Refit client as the app builds it; <paramref name="front"/> (one of the app's handlers) runs before this server.</summary>
    public T Api<T>(DelegatingHandler? front = null)
    {
        if (front is not null)
            front.InnerHandler = this;
        return RestService.ForGenerated<T>(
            new HttpClient(front ?? (HttpMessageHandler)this) { BaseAddress = new Uri("https://api.test") },
            new RefitSettings(new SystemTextJsonContentSerializer(ApiJsonOptions.Create())));
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var sent = request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        lock (Requests)
        {
            Headers.Add(request.Headers);
            Requests.Add((request.RequestUri!.PathAndQuery, sent, request.Method));
        }
        var (status, body) = ByPath.TryGetValue(request.RequestUri.AbsolutePath, out var routed)
            ? routed
            : replies[Math.Min(Interlocked.Increment(ref _next) - 1, replies.Length - 1)];
        return new HttpResponseMessage(status)
        {
            RequestMessage = request,
            Content = new StringContent(body, Encoding.UTF8, "application/json")
        };
    }
}
