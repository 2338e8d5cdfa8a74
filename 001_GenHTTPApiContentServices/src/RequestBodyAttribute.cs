using System;

namespace GenHTTP.Api.Content.Services;

/// <summary>
/// Indicates that a method accepts a request body in the given format.
/// </summary>
/// <remarks>
/// This can be used by the server engine to generate documentation and api explorers in different formats
/// such as the OpenAPI specification.
/// </remarks>
/// <param name="description">Describes the format or contents of the request body.</param>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class RequestBodyAttribute(string? description = null) : DocumentationAttribute
{

    #region Get-/Setters

    /// <summary>
    /// Describes the format or contents of the request body.
    /// </summary>
    public string? Description { get; } = description;

    /// <summary>
    /// The type of the request body, if known.
    /// </summary>
    public Type? Type { get; set; }

    /// <summary>
    /// The content type of the incoming body, e.g. application/json.
    /// </summary>
    public string? ContentType { get; set; }

    #endregion

}
