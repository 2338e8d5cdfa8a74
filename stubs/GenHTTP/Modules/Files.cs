// Stand-in for GenHTTP.Modules.Files (GenHTTP is not served by NuGet here): serves the files of a
// directory with their content types; a directory's default page is its index.html.
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using Microsoft.AspNetCore.StaticFiles;

namespace GenHTTP.Modules.Files;

public static class Assets
{
    public static IHandlerBuilder From(string directory) => new AssetsBuilder(directory);

    private sealed class AssetsBuilder(string directory) : IHandlerBuilder
    {
        public IHandler Build() => new AssetsHandler(Path.GetFullPath(directory));
    }

    /// <summary>Answers GET and HEAD for files under the root; paths leaving the root and missing files are left to the next handler.</summary>
    private sealed class AssetsHandler(string root) : IHandler
    {
        private static readonly FileExtensionContentTypeProvider ContentTypes = new();

        public ValueTask PrepareAsync(IServer server) => ValueTask.CompletedTask;

        public async ValueTask<IResponse?> HandleAsync(IRequest request)
        {
            if (request.Header.Method is not ("GET" or "HEAD"))
                return null;
            var path = Path.GetFullPath(Path.Combine(root, request.Header.Path.TrimStart('/')));
            if (path != root && !path.StartsWith(Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                return null;
            if (Directory.Exists(path))
                path = Path.Combine(path, "index.html");
            if (!File.Exists(path))
                return null;
            var contentType = ContentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream";
            return request.Respond().Content(await File.ReadAllBytesAsync(path), contentType).Build();
        }
    }
}
