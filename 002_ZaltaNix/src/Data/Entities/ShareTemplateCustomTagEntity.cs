/*
 * Plain EF Core row for one custom tag of a share template, with type flags and JSON text columns.
 */
namespace ZaltaNix.Data.Entities;

/// <summary>
/// Custom tag of a share template; options and settings are kept as JSON text.
/// </summary>
public sealed class ShareTemplateCustomTagEntity
{
    public int Id { get; set; }
    public int TemplateId { get; set; }
    /// <summary>
    /// Order of the tag within its template.
    /// </summary>
    public int Position { get; set; }
    public string Slug { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string TagName { get; set; } = string.Empty;
    public bool IsRequired { get; set; }
    public string TagType { get; set; } = string.Empty;
    public bool IsCrmQuery { get; set; }
    public bool IsList { get; set; }
    public bool IsHtml { get; set; }
    public bool IsText { get; set; }
    public bool IsDate { get; set; }
    public bool IsTime { get; set; }
    public bool HasOptions { get; set; }
    public string? Instructions { get; set; }
    /// <summary>
    /// Defaults to an empty JSON array and SettingsJson to an empty object, so new rows hold
    /// parseable JSON.
    /// </summary>
    public string OptionsJson { get; set; } = "[]";
    public string SettingsJson { get; set; } = "{}";
}
