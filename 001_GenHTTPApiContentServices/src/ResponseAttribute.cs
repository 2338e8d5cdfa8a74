using System;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Api.Content.Services;

/// <summary>
/// Documents a response that can be returned by the operation.
/// </summary>
/// <remarks>
/// This can be used by the server engine to generate documentation and api explorers in different formats
/// such as the OpenAPI specification.
/// </remarks>
/// <param name="status">The response status that is documented.</param>
/// <param name="description">Describes the purpose or semantics of the response for the given status.</param>
[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface,
    AllowMultiple = true
)]
public sealed class ResponseAttribute(ResponseStatus status, string? description = null) : DocumentationAttribute
{

    #region Get-/Setters

    /// <summary>
    /// The response status that is documented.
    /// </summary>
    public ResponseStatus Status { get; } = status;

    /// <summary>
    /// Describes the purpose or semantics of the response for the given status.
    /// </summary>
    public string? Description { get; } = description;

    /// <summary>
    /// The type of the response body, if known.
    /// </summary>
    public Type? Type { get; set; }

    /// <summary>
    /// The content type of the outgoing body, e.g. application/json.
    /// </summary>
    public string? ContentType { get; set; }

    #endregion

}
