/*
 * Checks that an OperationDocumentation keeps every entry added to it, in the order of the adds
 * and with repeats. The documentation attributes on ProductService.Create are read by reflection
 * and added one by one. ApiKeyConcern then adds its header, its Unauthorized response and the
 * header again in one chained call. The expected list is the attributes followed by those three,
 * so merging, reordering or dropping any entry fails the test.
 */
using System.Reflection;
using GenHTTP.Api.Content;
using GenHTTP.Api.Content.Services;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;

namespace ContentServices.Tests;

public class OperationDocumentationTests
{
    [Fact]
    public void MethodAttributesAndAConcernsEntries_AreKeptInOrder_WithRepeats_ThroughChainedAdds()
    {
        var method = typeof(ProductService).GetMethod(nameof(ProductService.Create))!;
        var declared = method.GetCustomAttributes<DocumentationAttribute>().ToList();
        var operation = new OperationDocumentation(RequestMethod.POST);
        foreach (var attribute in declared)
            operation.Add(attribute);
        var concern = new ApiKeyConcern();

        concern.AddDocumentation(operation);

        Assert.Equal(declared.Concat([concern.Key, concern.Unauthorized, concern.Key]), operation.Entries);
        // If reflection returned fewer attributes, the operation would hold fewer too and the
        // comparison above would still pass, so the count of six is pinned here.
        Assert.Equal(6, declared.Count);
    }

    private sealed class ProductService
    {
        [Tag("products")]
        [RequestBody("The product to create", ContentType = "application/json")]
        [Response(ResponseStatus.OK, "The created product")]
        [Response(ResponseStatus.BadRequest, "The product is not valid")]
        [ResponseHeader("Cache-Control", "Never cached")]
        [ResponseHeader(ResponseStatus.OK, "Location", "Where the new product can be read")]
        public void Create() { }
    }

    /// <summary>Documents its API-key header on every operation it guards, chaining its adds.</summary>
    private sealed class ApiKeyConcern : IDocumentedConcern
    {
        public readonly RequestHeaderAttribute Key = new("X-API-Key", "The caller's API key");
        public readonly ResponseAttribute Unauthorized = new(ResponseStatus.Unauthorized, "The API key is missing or wrong");

        public IHandler Content => throw new NotSupportedException();

        public ValueTask PrepareAsync(IServer server) => ValueTask.CompletedTask;

        public ValueTask<IResponse?> HandleAsync(IRequest request) => ValueTask.FromResult<IResponse?>(null);

        /// <summary>
        /// Each Add runs on what the previous Add returned, and the assertion requires the end of
        /// the chain to be operation itself.
        /// </summary>
        public void AddDocumentation(OperationDocumentation operation)
            => Assert.Same(operation, operation.Add(Key).Add(Unauthorized).Add(Key));
    }
}
