using System;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Api.Content.Services;

/// <summary>
/// Describes a single documentation entry of a serivce operation.
/// </summary>
/// <remarks>
/// Users may derive from this class to define custom attributes.
/// </remarks>
public abstract class DocumentationAttribute : Attribute
{
    #region Initialization

    /// <summary>
    /// Marks a method, class, struct or interface for documentation.
    /// </summary>
    protected DocumentationAttribute()
    {

    }

    #endregion

}
