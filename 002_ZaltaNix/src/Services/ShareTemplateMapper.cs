/*
 * Converts share-template server responses to SQLite entities and back, for full templates, list
 * rows, custom tags, subject lines and email fragments. Nested lists and maps live in JSON text
 * columns: the encode helpers write them when building entities, and the decode helpers parse them
 * when building responses, giving an empty value on blank or unparseable text. List queries go
 * through SelectListRows and then ToListResponse, so bodies are never loaded. Tag and subject-line
 * entities take their parent template id as an argument rather than from the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Responses;
using ZaltaNix.Serialization;

namespace ZaltaNix.Services;

/// <summary>
/// Conversions between share-template wire DTOs and the offline share-template SQLite entities
/// (ShareTemplateEntity / ShareTemplateCustomTagEntity / ShareTemplateSubjectLineEntity / EmailFragmentEntity).
///
/// Entities hold scalar columns plus JSON TEXT blobs for the nested lists (tag options/settings, cc/bcc)
/// — hence these JSON-backed list helpers.
/// </summary>
public static class ShareTemplateMapper
{
    /// <summary>
    /// Case-insensitive property matching for the reflection-based fallback deserializers in
    /// DecodeOptions and DecodeSettings; the source-generated ZaltaNixJsonContext is tried first
    /// and does not use these options.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    // ─────────────────────── ShareTemplate (singular, incl. body) ───────────────────────

    public static ShareTemplateEntity ToEntity(ShareTemplateResponse r) => new()
    {
        Id = r.Id,
        UserId = r.UserId ?? 0,
        IsApp = r.IsApp,
        Name = r.Name ?? string.Empty,
        Subject = r.Subject ?? string.Empty,
        HtmlBody = r.HtmlBody ?? string.Empty,
        TextBody = r.TextBody ?? string.Empty,
        IsEditable = r.IsEditable,
        IsDefault = r.IsDefault,
        CanBeSelected = r.CanBeSelected,
        IsActive = r.IsActive,
        IsFeatured = r.IsFeatured,
        BrandName = r.EffectiveBrandName,
        ExpiresAt = r.ExpiresAt,
        ImageUrl = r.ScreenshotUrl,
        Instructions = r.Instructions,
        IsSubjectEditable = r.IsSubjectEditable,
        SubjectLinesCount = r.SubjectLinesCount,
        HasShareLinkTag = r.HasShareLinkTag,
        HasSharedLinksTag = r.HasSharedLinksTag,
        HasCustomTags = r.HasCustomTags,
        IsCustomMessageAllowed = r.IsCustomMessageAllowed,
        IsCustomMessageRequired = r.IsCustomMessageRequired,
        HasCustomMessageTag = r.HasCustomMessageTag,
        HasEmailFragmentTag = r.HasEmailFragmentTag,
        HasEmailFragmentsTag = r.HasEmailFragmentsTag,
        MinEmailFragments = r.MinEmailFragments,
        MaxEmailFragments = r.MaxEmailFragments,
        HtmlHead = r.HtmlHead,
        CcRecipientsJson = EncodeStringArray(r.CcRecipients),
        BccRecipientsJson = EncodeStringArray(r.BccRecipients),
    };

    /// <summary>
    /// Lightweight Select-shape for list queries — same columns as the entity but omits
    /// HtmlBody / TextBody / HtmlHead so SQLite materialises only scalar columns + the small JSON recipient arrays
    /// rather than the full MIME parts.
    /// </summary>
    public static IQueryable<ShareTemplateListRow> SelectListRows(IQueryable<ShareTemplateEntity> query) =>
        query.Select(t => new ShareTemplateListRow
        {
            Id = t.Id,
            UserId = t.UserId,
            IsApp = t.IsApp,
            Name = t.Name,
            Subject = t.Subject,
            IsEditable = t.IsEditable,
            IsDefault = t.IsDefault,
            CanBeSelected = t.CanBeSelected,
            IsActive = t.IsActive,
            IsFeatured = t.IsFeatured,
            BrandName = t.BrandName,
            ExpiresAt = t.ExpiresAt,
            ImageUrl = t.ImageUrl,
            Instructions = t.Instructions,
            IsSubjectEditable = t.IsSubjectEditable,
            SubjectLinesCount = t.SubjectLinesCount,
            HasShareLinkTag = t.HasShareLinkTag,
            HasSharedLinksTag = t.HasSharedLinksTag,
            HasCustomTags = t.HasCustomTags,
            IsCustomMessageAllowed = t.IsCustomMessageAllowed,
            IsCustomMessageRequired = t.IsCustomMessageRequired,
            HasCustomMessageTag = t.HasCustomMessageTag,
            HasEmailFragmentTag = t.HasEmailFragmentTag,
            HasEmailFragmentsTag = t.HasEmailFragmentsTag,
            MinEmailFragments = t.MinEmailFragments,
            MaxEmailFragments = t.MaxEmailFragments,
            CcRecipientsJson = t.CcRecipientsJson,
            BccRecipientsJson = t.BccRecipientsJson,
        });

    /// <summary>
    /// Builds a list-view response from a projected row, so HtmlBody, TextBody and HtmlHead stay at
    /// the response's defaults. HasEitherLinkTag is not stored and is derived here: HasShareLinkTag
    /// false with HasSharedLinksTag true gives true. Recipient columns go through
    /// DecodeStringArray, so blank or malformed JSON becomes an empty list.
    /// </summary>
    public static ShareTemplateResponse ToListResponse(ShareTemplateListRow r) => new()
    {
        Id = r.Id,
        UserId = r.UserId,
        Name = r.Name,
        Subject = r.Subject,
        IsApp = r.IsApp,
        IsEditable = r.IsEditable,
        IsDefault = r.IsDefault,
        CanBeSelected = r.CanBeSelected,
        IsActive = r.IsActive,
        IsFeatured = r.IsFeatured,
        BrandName = r.BrandName,
        ExpiresAt = r.ExpiresAt,
        ImageUrl = r.ImageUrl,
        Instructions = r.Instructions,
        IsSubjectEditable = r.IsSubjectEditable,
        SubjectLinesCount = r.SubjectLinesCount,
        HasShareLinkTag = r.HasShareLinkTag,
        HasSharedLinksTag = r.HasSharedLinksTag,
        HasEitherLinkTag = r.HasShareLinkTag || r.HasSharedLinksTag,
        HasCustomTags = r.HasCustomTags,
        IsCustomMessageAllowed = r.IsCustomMessageAllowed,
        IsCustomMessageRequired = r.IsCustomMessageRequired,
        HasCustomMessageTag = r.HasCustomMessageTag,
        HasEmailFragmentTag = r.HasEmailFragmentTag,
        HasEmailFragmentsTag = r.HasEmailFragmentsTag,
        MinEmailFragments = r.MinEmailFragments,
        MaxEmailFragments = r.MaxEmailFragments,
        CcRecipients = DecodeStringArray(r.CcRecipientsJson),
        BccRecipients = DecodeStringArray(r.BccRecipientsJson),
    };

    /// <summary>
    /// Full-detail counterpart of ToListResponse that also copies the body columns and HtmlHead.
    /// BrandName and ImageUrl come from columns that ToEntity filled from EffectiveBrandName and
    /// ScreenshotUrl, so after a round trip those values appear in the response's BrandName and
    /// ImageUrl.
    /// </summary>
    public static ShareTemplateResponse ToResponse(ShareTemplateEntity e) => new()
    {
        Id = e.Id,
        UserId = e.UserId,
        Name = e.Name,
        Subject = e.Subject,
        HtmlBody = e.HtmlBody,
        TextBody = e.TextBody,
        IsApp = e.IsApp,
        IsEditable = e.IsEditable,
        IsDefault = e.IsDefault,
        CanBeSelected = e.CanBeSelected,
        IsActive = e.IsActive,
        IsFeatured = e.IsFeatured,
        BrandName = e.BrandName,
        ExpiresAt = e.ExpiresAt,
        ImageUrl = e.ImageUrl,
        Instructions = e.Instructions,
        IsSubjectEditable = e.IsSubjectEditable,
        SubjectLinesCount = e.SubjectLinesCount,
        HasShareLinkTag = e.HasShareLinkTag,
        HasSharedLinksTag = e.HasSharedLinksTag,
        HasEitherLinkTag = e.HasShareLinkTag || e.HasSharedLinksTag,
        HasCustomTags = e.HasCustomTags,
        IsCustomMessageAllowed = e.IsCustomMessageAllowed,
        IsCustomMessageRequired = e.IsCustomMessageRequired,
        HasCustomMessageTag = e.HasCustomMessageTag,
        HasEmailFragmentTag = e.HasEmailFragmentTag,
        HasEmailFragmentsTag = e.HasEmailFragmentsTag,
        MinEmailFragments = e.MinEmailFragments,
        MaxEmailFragments = e.MaxEmailFragments,
        HtmlHead = e.HtmlHead,
        CcRecipients = DecodeStringArray(e.CcRecipientsJson),
        BccRecipients = DecodeStringArray(e.BccRecipientsJson),
    };

    // ─────────────────────── ShareTemplateCustomTag ───────────────────────

    public static ShareTemplateCustomTagEntity ToTagEntity(ShareTemplateCustomTagResponse r, int templateId) => new()
    {
        Id = r.Id,
        TemplateId = templateId,
        Position = r.Position,
        Slug = r.Slug ?? string.Empty,
        Name = r.Name ?? string.Empty,
        TagName = r.TagName ?? string.Empty,
        IsRequired = r.IsRequired,
        TagType = r.TagType ?? string.Empty,
        IsCrmQuery = r.IsCrmQuery,
        IsList = r.IsList,
        IsHtml = r.IsHtml,
        IsText = r.IsText,
        IsDate = r.IsDate,
        IsTime = r.IsTime,
        HasOptions = r.HasOptions,
        Instructions = r.Instructions,
        OptionsJson = EncodeOptions(r.Options),
        SettingsJson = EncodeSettings(r.Settings),
    };

    /// <summary>
    /// Rebuilds a tag response from its entity, parsing OptionsJson and SettingsJson; the returned
    /// settings map ignores key case, so a lookup of "placeholder" finds a stored "Placeholder".
    /// </summary>
    public static ShareTemplateCustomTagResponse ToTagResponse(ShareTemplateCustomTagEntity e) => new()
    {
        Id = e.Id,
        TemplateId = e.TemplateId,
        Position = e.Position,
        Slug = e.Slug,
        Name = e.Name,
        TagName = e.TagName,
        IsRequired = e.IsRequired,
        TagType = e.TagType,
        IsCrmQuery = e.IsCrmQuery,
        IsList = e.IsList,
        IsHtml = e.IsHtml,
        IsText = e.IsText,
        IsDate = e.IsDate,
        IsTime = e.IsTime,
        HasOptions = e.HasOptions,
        Instructions = e.Instructions,
        Options = DecodeOptions(e.OptionsJson),
        Settings = DecodeSettings(e.SettingsJson),
    };

    #region JSON helpers for nested lists / dictionaries

    /// <summary>
    /// Serialises tag options to a JSON array through the source-generated context, materialising
    /// the sequence first so it is enumerated once.
    /// </summary>
    public static string EncodeOptions(IEnumerable<ShareTemplateCustomTagOption>? options)
    {
        try
        {
            // A null options sequence is stored as "[]" rather than "null".
            var list = options is null ? [] : options.ToList();
            return JsonSerializer.Serialize(list, ZaltaNixJsonContext.Default.ListShareTemplateCustomTagOption);
        }
        catch
        {
            // Any failure, including one thrown while enumerating the input, stores an empty array
            // instead of propagating, so the tag entity is still written but its options are lost.
            return "[]";
        }
    }

    public static List<ShareTemplateCustomTagOption> DecodeOptions(string? json)
    {
        // Blank or whitespace-only text, such as a column never filled, returns an empty list
        // before any parsing.
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            // The reflection fallback runs only when the generated deserializer returns null,
            // which happens for the JSON literal null; that input also gives null there, so "null"
            // ends as an empty list. A syntax error throws instead and skips the fallback.
            return JsonSerializer.Deserialize(json, ZaltaNixJsonContext.Default.ListShareTemplateCustomTagOption)
                ?? JsonSerializer.Deserialize<List<ShareTemplateCustomTagOption>>(json, JsonOptions)
                ?? [];
        }
        catch
        {
            // Malformed JSON or a shape mismatch such as {} instead of an array lands here and
            // yields an empty list.
            return [];
        }
    }

    public static string EncodeSettings(IReadOnlyDictionary<string, string>? settings)
    {
        try
        {
            // The case-insensitive copy throws when two keys differ only in case, for example
            // Color and color; the catch below then stores "{}", so every setting of that tag is
            // dropped. Keys are still written with their original casing.
            var dict = settings is null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(settings, StringComparer.OrdinalIgnoreCase);
            return JsonSerializer.Serialize(dict, ZaltaNixJsonContext.Default.DictionaryStringString);
        }
        catch
        {
            return "{}";
        }
    }

    /// <summary>
    /// Parses SettingsJson into a map whose lookups ignore key case on every path, including the
    /// blank and failure ones.
    /// </summary>
    public static Dictionary<string, string> DecodeSettings(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            // As in DecodeOptions, the fallback only matters for the literal null; a non-string
            // value such as {"size":3} throws and is caught below.
            var decoded = JsonSerializer.Deserialize(json, ZaltaNixJsonContext.Default.DictionaryStringString)
                ?? JsonSerializer.Deserialize<Dictionary<string, string>>(json, JsonOptions)
                ?? new Dictionary<string, string>();
            // Re-wrapped because the deserialised dictionary uses the default ordinal comparer;
            // JSON holding keys that differ only in case makes this copy throw, giving an empty
            // map.
            return new Dictionary<string, string>(decoded, StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    #endregion

    // ─────────────────────── ShareTemplateSubjectLine ───────────────────────

    public static ShareTemplateSubjectLineEntity ToSubjectLineEntity(ShareTemplateSubjectLineResponse r, int templateId) => new()
    {
        Id = r.Id,
        TemplateId = templateId,
        Position = r.Position,
        Subject = r.Subject ?? string.Empty,
    };

    /// <summary>
    /// Straight copy; the TemplateId here is the stored column, which ToSubjectLineEntity took from
    /// its argument rather than from the response.
    /// </summary>
    public static ShareTemplateSubjectLineResponse ToSubjectLineResponse(ShareTemplateSubjectLineEntity e) => new()
    {
        Id = e.Id,
        TemplateId = e.TemplateId,
        Position = e.Position,
        Subject = e.Subject,
    };

    // ─────────────────────── EmailFragment ───────────────────────

    public static EmailFragmentEntity ToFragmentEntity(EmailFragmentResponse r) => new()
    {
        Id = r.Id,
        TeamId = r.TeamId,
        Name = r.Name ?? string.Empty,
        DisplayName = r.DisplayName,
        Slug = r.Slug ?? string.Empty,
        AssetId = r.AssetId,
        Status = r.Status ?? string.Empty,
        IsActive = r.IsActive,
        IsInactive = r.IsInactive,
        IsExpired = r.IsExpired,
        ExpiresAt = r.ExpiresAt,
        CreatedAt = r.CreatedAt,
        UpdatedAt = r.UpdatedAt,
        Content = r.Content ?? string.Empty,
    };

    /// <summary>
    /// Straight copy of the fragment columns, with IsActive, IsInactive and IsExpired returned
    /// exactly as stored; nothing is recomputed from ExpiresAt.
    /// </summary>
    public static EmailFragmentResponse ToFragmentResponse(EmailFragmentEntity e) => new()
    {
        Id = e.Id,
        TeamId = e.TeamId,
        Name = e.Name,
        DisplayName = e.DisplayName,
        Slug = e.Slug,
        AssetId = e.AssetId,
        Status = e.Status,
        IsActive = e.IsActive,
        IsInactive = e.IsInactive,
        IsExpired = e.IsExpired,
        ExpiresAt = e.ExpiresAt,
        CreatedAt = e.CreatedAt,
        UpdatedAt = e.UpdatedAt,
        Content = e.Content,
    };

    #region small string-array JSON helpers

    /// <summary>
    /// Stores cc and bcc lists as a JSON string array; null input and any serialisation failure
    /// both give "[]".
    /// </summary>
    private static string EncodeStringArray(IEnumerable<string>? values)
    {
        try
        {
            var list = values is null ? [] : values.ToList();
            return JsonSerializer.Serialize(list, ZaltaNixJsonContext.Default.ListString);
        }
        catch { return "[]"; }
    }

    /// <summary>
    /// Reads cc and bcc columns back into a list; blank, malformed or literal null JSON all give an
    /// empty list. Unlike DecodeOptions there is no reflection fallback.
    /// </summary>
    private static List<string> DecodeStringArray(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            return JsonSerializer.Deserialize(json, ZaltaNixJsonContext.Default.ListString) ?? [];
        }
        catch { return []; }
    }

    #endregion
}
