using System;

namespace GenHTTP.Api.Content.Services;

/// <summary>
/// Describes a request header that the operation requires or honors.
/// </summary>
/// <remarks>
/// This can be used by the server engine to generate documentation and api explorers in different formats
/// such as the OpenAPI specification.
/// </remarks>
/// <param name="name">The name of the request header.</param>
/// <param name="description">Describes the value or semantics of the header.</param>
[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface,
    AllowMultiple = true
)]
public sealed class RequestHeaderAttribute(string name, string? description = null) : DocumentationAttribute
{

    #region Get-/Setters

    /// <summary>
    /// The name of the request header.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// Describes the value or semantics of the header.
    /// </summary>
    public string? Description { get; } = description;

    /// <summary>
    /// Determines whether the header must be present for the operation to succeed.
    /// </summary>
    public bool Required { get; set; }

    /// <summary>
    /// The type of the header value, if known.
    /// </summary>
    public Type? Type { get; set; }

    #endregion

}
