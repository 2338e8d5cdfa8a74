// Stand-in for GenHTTP.Modules.IO (GenHTTP is not served by NuGet here): text content for a response.
using System.Text;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Modules.IO;

public static class ResponseBuilderExtensions
{
    /// <summary>Sets the text, UTF-8 encoded, as the body with the given content type.</summary>
    public static ResponseBuilder Content(this ResponseBuilder builder, string content, ContentType contentType)
        => builder.Content(Encoding.UTF8.GetBytes(content), contentType.MediaType + "; charset=utf-8");
}
