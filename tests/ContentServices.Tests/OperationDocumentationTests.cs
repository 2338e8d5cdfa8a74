using System.Reflection;
using GenHTTP.Api.Content.Services;
using GenHTTP.Api.Protocol;

namespace ContentServices.Tests;

public class OperationDocumentationTests
{
    [Fact]
    public void Add_KeepsEntriesInOrder_KeepsRepeats_AndChains()
    {
        var tag = new TagAttribute("orders");
        var body = new RequestBodyAttribute("order") { ContentType = "application/json" };
        var operation = new OperationDocumentation(RequestMethod.PUT);

        var returned = operation.Add(tag).Add(body).Add(tag);

        Assert.Same(operation, returned);
        Assert.Equal(RequestMethod.PUT, operation.Method);
        Assert.Equal(new DocumentationAttribute[] { tag, body, tag }, operation.Entries);
    }

    [Theory]
    [InlineData(typeof(TagAttribute), false, AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface)]
    [InlineData(typeof(RequestBodyAttribute), true, AttributeTargets.Method)]
    [InlineData(typeof(RequestHeaderAttribute), true, AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface)]
    [InlineData(typeof(ResponseAttribute), true, AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface)]
    [InlineData(typeof(ResponseHeaderAttribute), true, AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface)]
    public void Attributes_RepeatAndTarget_AsDeclared(Type attribute, bool allowMultiple, AttributeTargets targets)
    {
        var usage = attribute.GetCustomAttribute<AttributeUsageAttribute>()!;

        Assert.Equal(allowMultiple, usage.AllowMultiple);
        Assert.Equal(targets, usage.ValidOn);
        Assert.True(typeof(DocumentationAttribute).IsAssignableFrom(attribute));
    }

    [Fact]
    public void ResponseHeader_WithoutStatus_AppliesToEveryResponse_WithStatus_ToThatOne()
    {
        var general = new ResponseHeaderAttribute("Cache-Control", "never");
        var bound = new ResponseHeaderAttribute(ResponseStatus.NotFound, "Retry-After", "seconds");

        Assert.Null(general.Status);
        Assert.Equal(("Cache-Control", "never"), (general.Name, general.Description));
        Assert.Equal(ResponseStatus.NotFound, bound.Status);
        Assert.Equal(("Retry-After", "seconds"), (bound.Name, bound.Description));
    }
}
