using System.Collections.Generic;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Api.Content.Services;

/// <summary>
/// Collects the documentation of a single service operation (method and response).
/// </summary>
/// <remarks>
/// This can be used by the server engine to generate documentation and api explorers in different formats
/// such as the OpenAPI specification.
/// </remarks>
/// <param name="method">The request method being documented.</param>
public sealed class OperationDocumentation(RequestMethod method)
{
    /// <summary>
    /// Entries are kept in insertion order, and duplicates or repeated attribute instances are
    /// stored again rather than merged.
    /// </summary>
    private readonly List<DocumentationAttribute> _entries = [];

    /// <summary>
    /// The request method being documented.
    /// </summary>
    public RequestMethod Method { get; } = method;

    /// <summary>
    /// All documentation entries attached to this operation.
    /// </summary>
    public IReadOnlyList<DocumentationAttribute> Entries => _entries;

    /// <summary>
    /// Adds the given documentation entry.
    /// </summary>
    public OperationDocumentation Add(DocumentationAttribute documentation)
    {
        // No null check is made here, so a null entry would end up in Entries.
        _entries.Add(documentation);
        // Returning this allows several Add calls to be chained on one operation.
        return this;
    }

}
