/*
 * Body holding a filter name, an optional description and filter JSON kept as a JsonElement.
 */
using System.Text.Json;

namespace ZaltaNix.Models.Requests;

/// <summary>
/// POST /user-contacts/search-filters.
/// </summary>
public sealed class UserContactSearchFilterWriteRequest
{
    public string Name { get; set; } = "";

    public string? Description { get; set; }

    /// <summary>
    /// A default JsonElement has ValueKind Undefined until a parsed value is assigned.
    /// </summary>
    public JsonElement FilterData { get; set; }
}
