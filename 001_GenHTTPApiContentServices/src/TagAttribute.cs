using System;

namespace GenHTTP.Api.Content.Services;

/// <summary>
/// Assigns the given tag to a class (affects all methods) or single methods.
/// </summary>
/// <remarks>
/// This can be used by the server engine to generate documentation and api explorers in different formats
/// such as the OpenAPI specification.
/// </remarks>
/// <param name="name">The name of the tag, e.g. for grouping.</param>
[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface
)]
public sealed class TagAttribute(string name) : DocumentationAttribute
{

    #region Get-/Setters

    /// <summary>
    /// The name of the tag.
    /// </summary>
    public string Name { get; } = name;

    #endregion

}
