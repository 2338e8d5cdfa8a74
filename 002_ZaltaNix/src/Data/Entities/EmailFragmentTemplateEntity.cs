namespace ZaltaNix.Data.Entities;

/// <summary>
/// Link table between email fragments and share templates. Many-to-many
/// between fragments and templates; <see cref="ShareTemplateEntity.HasEmailFragmentTag"/>
/// and <see cref="ShareTemplateEntity.HasEmailFragmentsTag"/> decide whether the picker
/// should consult this table at all.
/// </summary>
public sealed class EmailFragmentTemplateEntity
{
    /// <summary>
    /// One row per fragment-template pair; the same fragment may link to many templates.
    /// </summary>
    public int EmailFragmentId { get; set; }
    /// <summary>
    /// Share template id of the pair.
    /// </summary>
    public int ShareTemplateId { get; set; }
}
