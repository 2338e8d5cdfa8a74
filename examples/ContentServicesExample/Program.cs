/*
 * Builds the documentation of one service operation from the attributes on a sample method, lets a
 * concern add its own entries, then prints the operation and one line per collected entry.
 */
using System.Reflection;
using GenHTTP.Api.Content;
using GenHTTP.Api.Content.Services;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;

// Documents one service operation from the attributes on its method, then lets a concern add its own entry.
var method = typeof(ProductService).GetMethod(nameof(ProductService.Create))!;
var operation = new OperationDocumentation(RequestMethod.POST);

// The generic GetCustomAttributes also returns attributes derived from DocumentationAttribute,
// which is how the tag, body, header and response attributes are all picked up.
foreach (var attribute in method.GetCustomAttributes<DocumentationAttribute>())
{
    operation.Add(attribute);
}

// The concern is not run as a handler here; only its documentation hook is called, adding its
// entries after the method's.
new ApiKeyConcern().AddDocumentation(operation);

Console.WriteLine($"{operation.Method} {method.Name}");
foreach (var entry in operation.Entries)
{
    // The more specific pattern comes first: a response header with a status matches before the
    // general response-header case. Any other entry type prints just its type name.
    Console.WriteLine(entry switch
    {
        TagAttribute tag => $"  tag {tag.Name}",
        RequestBodyAttribute body => $"  request body {body.ContentType}: {body.Description}",
        RequestHeaderAttribute header => $"  request header {header.Name}: {header.Description}",
        ResponseAttribute response => $"  response {(int)response.Status}: {response.Description}",
        ResponseHeaderAttribute header when header.Status is { } status => $"  response header {header.Name} on {(int)status}: {header.Description}",
        ResponseHeaderAttribute header => $"  response header {header.Name}: {header.Description}",
        _ => $"  {entry.GetType().Name}"
    });
}

internal sealed class ProductService
{
    /// <summary>
    /// The two Response and two ResponseHeader attributes stack on one method. The Cache-Control
    /// header has no status, while the Location header is tied to OK.
    /// </summary>
    [Tag("products")]
    [RequestBody("The product to create", ContentType = "application/json")]
    [RequestHeader("Accept-Language", "Language of the returned texts")]
    [Response(ResponseStatus.OK, "The created product")]
    [Response(ResponseStatus.BadRequest, "The product is not valid")]
    [ResponseHeader("Cache-Control", "Never cached")]
    [ResponseHeader(ResponseStatus.OK, "Location", "Where the new product can be read")]
    public void Create() { }
}

/// <summary>A concern that requires an API key and documents that header on every operation it guards.</summary>
internal sealed class ApiKeyConcern : IDocumentedConcern
{
    /// <summary>
    /// Throws because this program only asks the concern for documentation, never for content.
    /// </summary>
    public IHandler Content => throw new NotSupportedException("The example only documents.");

    public ValueTask PrepareAsync(IServer server) => ValueTask.CompletedTask;

    public ValueTask<IResponse?> HandleAsync(IRequest request) => ValueTask.FromResult<IResponse?>(null);

    /// <summary>
    /// Add returns the operation, which lets the two entries be chained.
    /// </summary>
    public void AddDocumentation(OperationDocumentation operation)
        => operation.Add(new RequestHeaderAttribute("X-API-Key", "The caller's API key"))
                    .Add(new ResponseAttribute(ResponseStatus.Unauthorized, "The API key is missing or wrong"));
}
