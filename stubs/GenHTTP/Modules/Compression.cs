// Stand-in for GenHTTP.Modules.Compression (GenHTTP is not served by NuGet here): compresses textual
// responses with Brotli or gzip when the request accepts it.
using System.IO.Compression;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Modules.Compression;

public static class CompressionExtensions
{
    public static IServerHost Compression(this IServerHost host) => host.Add(new CompressionConcernBuilder());

    private sealed class CompressionConcernBuilder : IConcernBuilder
    {
        public IConcern Build(IHandler content) => new CompressionConcern(content);
    }

    private sealed class CompressionConcern(IHandler content) : IConcern
    {
        public IHandler Content { get; } = content;

        public ValueTask PrepareAsync(IServer server) => Content.PrepareAsync(server);

        public async ValueTask<IResponse?> HandleAsync(IRequest request)
        {
            var response = await Content.HandleAsync(request);
            if (response?.Content is not { Length: > 0 } body || !IsText(response.ContentType) || response.Headers.ContainsKey("Content-Encoding"))
                return response;

            var accepted = (request.Header.Headers.GetEntry("Accept-Encoding") ?? "").Split(',')
                .Select(e => e.Split(';')[0].Trim().ToLowerInvariant()).ToHashSet();
            var encoding = accepted.Contains("br") ? "br" : accepted.Contains("gzip") ? "gzip" : null;
            if (encoding is null)
                return response;

            using var buffer = new MemoryStream();
            await using (Stream zip = encoding == "br"
                             ? new BrotliStream(buffer, CompressionLevel.Fastest)
                             : new GZipStream(buffer, CompressionLevel.Fastest))
            {
                await zip.WriteAsync(body);
            }

            response.Content = buffer.ToArray();
            response.Headers["Content-Encoding"] = encoding;
            response.Headers["Vary"] = "Accept-Encoding";
            return response;
        }

        private static bool IsText(string? contentType) =>
            contentType is not null && (contentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase)
                                        || contentType.Contains("json", StringComparison.OrdinalIgnoreCase)
                                        || contentType.Contains("javascript", StringComparison.OrdinalIgnoreCase)
                                        || contentType.Contains("xml", StringComparison.OrdinalIgnoreCase));
    }
}
