using System;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Api.Content.Services;

/// <summary>
/// Describes a response header that the operation may set or honor.
/// </summary>
/// <remarks>
/// This can be used by the server engine to generate documentation and api explorers in different formats
/// such as the OpenAPI specification.
/// </remarks>
[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface,
    AllowMultiple = true
)]
public sealed class ResponseHeaderAttribute : DocumentationAttribute
{

    #region Initialization

    /// <summary>
    /// Describes a response header in general (independent of a certain response status).
    /// </summary>
    /// <param name="name">The name of the response header.</param>
    /// <param name="description">Describes the value or semantics of the header.</param>
    public ResponseHeaderAttribute(string name, string? description = null)
    {
        // The status-less constructor leaves Status null, which marks the header as applying to
        // every response of the operation rather than to one status.
        Name = name;
        // Name and Description are get-only, so this constructor is the only place they are set;
        // the status overload chains here first and then assigns Status, which keeps the two
        // constructors from drifting apart.
        Description = description;
    }

    /// <summary>
    /// Describes a response header for a certain response status.
    /// </summary>
    /// <param name="status">The response status that the header applies to.</param>
    /// <param name="name">The name of the response header.</param>
    /// <param name="description">Describes the value or semantics of the header.</param>
    public ResponseHeaderAttribute(ResponseStatus status, string name, string? description = null)
        : this(name, description) => Status = status;

    #endregion

    #region Get-/Setters

    /// <summary>
    /// The response status that the header applies to, if it is bound to one.
    /// </summary>
    public ResponseStatus? Status { get; }

    /// <summary>
    /// The name of the response header.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Describes the value or semantics of the header.
    /// </summary>
    public string? Description { get; }

    /// <summary>
    /// The type of the header value, if known.
    /// </summary>
    public Type? Type { get; set; }

    #endregion

}
