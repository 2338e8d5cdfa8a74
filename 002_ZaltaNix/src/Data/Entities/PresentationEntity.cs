using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace ZaltaNix.Data.Entities;

/// <summary>
/// Local copy of a presentation from the API: identity, display, locale, sharing flags and
/// sync bookkeeping, plus accessors over the raw settings JSON.
/// </summary>
public class PresentationEntity
{
    /// <summary>
    /// API primary key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Owning brand from the API. Null for brand-less presentations.
    /// </summary>
    public int? BrandId { get; set; }

    /// <summary>
    /// Short string key from the API.
    /// </summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// First character of the title, used for A–Z grouping.
    /// </summary>
    public string FirstCharacter { get; set; } = string.Empty;

    /// <summary>
    /// ISO locale code (e.g. "en").
    /// </summary>
    public string Locale { get; set; } = "en";

    /// <summary>
    /// Lowercase title, the search/sort key.
    /// </summary>
    public string LowercaseName { get; set; } = string.Empty;

    /// <summary>
    /// Display title.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Raw settings JSON from the API.
    /// </summary>
    public string Settings { get; set; } = "{}";

    /// <summary>
    /// Whether the presentation is shown in the main list.
    /// </summary>
    public bool ShowInMainList { get; set; } = true;

    /// <summary>
    /// URL slug from the API.
    /// </summary>
    public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// Lifecycle status string from the API (e.g. "Available").
    /// </summary>
    public string Status { get; set; } = "Available";

    /// <summary>
    /// Content type from the API.
    /// </summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// Creation timestamp from the API.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Last-modified timestamp from the API.
    /// </summary>
    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// Whether the presentation can be exported.
    /// </summary>
    public bool CanBeExported { get; set; }

    /// <summary>
    /// Whether the presentation can be shared via email.
    /// </summary>
    public bool CanBeSharedViaEmail { get; set; }

    /// <summary>
    /// Whether the presentation can be shared via link.
    /// </summary>
    public bool CanBeSharedViaLink { get; set; }

    /// <summary>
    /// Whether the presentation can be shared via space.
    /// </summary>
    public bool CanBeSharedViaSpace { get; set; }

    /// <summary>
    /// Whether the presentation can be shared via text message.
    /// </summary>
    public bool CanBeSharedViaText { get; set; }

    /// <summary>
    /// True when <em>any</em> share capability is enabled — email, link, space, or text.
    /// </summary>
    [NotMapped]
    public bool CanBeShared => CanBeSharedViaEmail || CanBeSharedViaLink || CanBeSharedViaSpace || CanBeSharedViaText;

    /// <summary>
    /// Team this presentation belongs to.
    /// </summary>
    public int? TeamId { get; set; }

    /// <summary>
    /// Thumbnail content hash from the API.
    /// </summary>
    public string? ThumbnailHash { get; set; }

    /// <summary>
    /// Thumbnail URL from the API.
    /// </summary>
    public string? ThumbnailUrl { get; set; }

    /// <summary>
    /// Owning user from the API.
    /// </summary>
    public int UserId { get; set; }

    /// <summary>
    /// Owner id from the API.
    /// </summary>
    public int? OwnerId { get; set; }

    /// <summary>
    /// Content modification timestamp.
    /// </summary>
    public DateTime ContentUpdatedAt { get; set; }

    /// <summary>
    /// API-reported download size in bytes.
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    /// Whether the presentation has a transcript attached.
    /// </summary>
    public bool HasTranscript { get; set; }

    /// <summary>
    /// Whether the asset is flagged as internal-use-only.
    /// </summary>
    public bool IsInternalUseOnly { get; set; }

    /// <summary>
    /// Whether the asset can be used in Haystack.
    /// </summary>
    public bool CanBeUsedInHaystack { get; set; }

    /// <summary>
    /// Whether the asset is a Ceros experience.
    /// </summary>
    public bool IsCerosExperience { get; set; }

    /// <summary>
    /// Whether the asset is featured.
    /// </summary>
    public bool IsFeatured { get; set; }

    /// <summary>
    /// Whether the asset can be rated.
    /// </summary>
    public bool IsRateable { get; set; }

    /// <summary>
    /// Whether the presentation is a PDF form.
    /// </summary>
    public bool IsPdfForm { get; set; }

    /// <summary>
    /// Whether the asset is private.
    /// </summary>
    public bool IsPrivate { get; set; }

    /// <summary>
    /// Whether the asset is an iSpring-produced runtime.
    /// </summary>
    public bool IsIspring { get; set; }

    /// <summary>
    /// Whether the asset is a slide deck.
    /// </summary>
    public bool IsSlideDeck { get; set; }

    /// <summary>
    /// Number of comments on the asset.
    /// </summary>
    public int CommentCount { get; set; }

    /// <summary>
    /// Total page count for paginated content.
    /// </summary>
    public int NumPages { get; set; }

    /// <summary>
    /// Number of subscribers.
    /// </summary>
    public int SubscriberCount { get; set; }

    /// <summary>
    /// Local package file hash. Used for change detection when comparing remote vs local state.
    /// </summary>
    public string? FilesHash { get; set; }

    /// <summary>
    /// Package file hash per the API, used for change detection.
    /// </summary>
    public string? RemoteFilesHash { get; set; }

    /// <summary>
    /// Whether the presentation should send activity events to CRM.
    /// </summary>
    public bool SendActivityToCrm { get; set; }

    /// <summary>
    /// Whether the presentation can be printed by the user.
    /// </summary>
    public bool CanBePrintedByUser { get; set; }

    /// <summary>
    /// External URL of the presentation.
    /// </summary>
    public string? ExternalUrl { get; set; }

    /// <summary>
    /// External id of the presentation.
    /// </summary>
    public string? ExternalId { get; set; }

    /// <summary>
    /// Share-template override from the API. Null when none.
    /// </summary>
    public int? ShareTemplateId { get; set; }

    /// <summary>
    /// True when a share template is required before sharing.
    /// </summary>
    public bool IsTemplateRequired { get; set; }

    /// <summary>
    /// Whether the asset has been bookmarked by the current user.
    /// </summary>
    public bool IsBookmarked { get; set; }

    /// <summary>
    /// Whether the presentation is installed locally.
    /// </summary>
    public bool Installed { get; set; }

    /// <summary>
    /// Whether the presentation was recently updated.
    /// </summary>
    public bool RecentlyUpdated { get; set; }

    /// <summary>
    /// User-facing description.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Marked as new to the user until the given timestamp. Null if not marked.
    /// </summary>
    [Column("marked_as_new_until")]
    public DateTime? MarkedAsNewUntil { get; set; }

    /// <summary>
    /// Custom instructions to display when the user opens the presentation.
    /// </summary>
    [Column("open_instructions")]
    public string? OpenInstructions { get; set; }

    /// <summary>
    /// How often the open instructions are shown.
    /// </summary>
    [Column("open_instructions_frequency")]
    public string? OpenInstructionsFrequency { get; set; }

    /// <summary>
    /// Main content path.
    /// </summary>
    public string? MainPath { get; set; }

    /// <summary>
    /// When the asset expires. Null if no expiration.
    /// </summary>
    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// Files of this presentation.
    /// </summary>
    public virtual ICollection<PresentationFileEntity> Files { get; set; } = [];

    /// <summary>
    /// Parses the Settings text at most once per instance, so changing Settings after the first
    /// read has no effect on the flags.
    /// </summary>
    private JsonElement SettingsJson
    {
        get
        {
            // Parsed once; malformed or non-object settings fall back to an empty object.
            if (_settingsJson is null)
            {
                // Any parse failure is caught, so bad JSON only reads every flag as its default.
                try
                {
                    // A null Settings is read as an empty object.
                    var root = JsonDocument.Parse(Settings ?? "{}").RootElement;
                    // Arrays or scalars at the root are replaced with an empty object so
                    // TryGetProperty never throws on a non-object.
                    _settingsJson = root.ValueKind == JsonValueKind.Object ? root : JsonDocument.Parse("{}").RootElement;
                }
                catch
                {
                    // Malformed settings fall back to an empty object.
                    _settingsJson = JsonDocument.Parse("{}").RootElement;
                }
            }
            // Always set by the branch above, so Value never throws here.
            return _settingsJson.Value;
        }
    }
    /// <summary>
    /// Cache of the parsed root; null until the first read.
    /// </summary>
    private JsonElement?         _settingsJson;

    /// <summary>
    /// Sets each share flag that is still false from the settings JSON.
    /// </summary>
    public void ApplyShareFlagsFromSettings()
    {
        // Only turns flags on: a flag already true from the API is never cleared by a false or
        // missing setting.
        if (!CanBeSharedViaEmail) CanBeSharedViaEmail = GetBool("can_be_shared",       defaultValue: false);
        // The email flag is read from the bare "can_be_shared" key, the others from
        // "can_be_shared_" plus the channel.
        if (!CanBeSharedViaLink)  CanBeSharedViaLink  = GetBool("can_be_shared_link", defaultValue: false);
        if (!CanBeSharedViaSpace) CanBeSharedViaSpace = GetBool("can_be_shared_space",defaultValue: false);
        if (!CanBeSharedViaText)  CanBeSharedViaText  = GetBool("can_be_shared_text", defaultValue: false);
    }

    /// <summary>
    /// Sets <see cref="CanBeExported"/> from <c>can_be_exported</c> in the settings JSON when it is still false.
    /// </summary>
    public void ApplyExportFlagFromSettings()
    {
        // One-way like the share flags: a missing or false setting leaves a true flag alone.
        if (!CanBeExported) CanBeExported = GetBool("can_be_exported", defaultValue: false);
    }

    /// <summary>True when annotations are allowed in the viewer for this asset.</summary>
    public bool CanBeAnnotated => GetBool("can_be_annotated");

    /// <summary>True when the search button should display in the viewer.</summary>
    public bool ShowSearchButton => GetBool("show_search_button");

    /// <summary>True when the thumbnail-browser button should display in the viewer.</summary>
    public bool ShowThumbnailBrowserButton => GetBool("show_thumbnail_browser_button");

    /// <summary>True when the settings button should display in the viewer.</summary>
    public bool ShowSettingsButton => GetBool("show_settings_button");

    /// <summary>True when forward/back navigation history is enabled in the viewer.</summary>
    public bool IsNavigationHistoryEnabled => GetBool("is_navigation_history_enabled", defaultValue: true);

    /// <summary>True when the top toolbar stays visible in the viewer.</summary>
    public bool AlwaysShowToolbar => GetBool("always_show_toolbar");

    /// <summary>
    /// Accepts JSON true/false, whole numbers (non-zero is true, e.g. 2 is true, 0 false), and
    /// strings "true"/"false" in any case or "1"/"0"; anything else, including 1.5 or "yes", gives
    /// the default.
    /// </summary>
    private bool GetBool(string key, bool defaultValue = false) =>
        SettingsJson.TryGetProperty(key, out var el)
            ? el.ValueKind switch
            {
                JsonValueKind.True   => true,
                JsonValueKind.False  => false,
                JsonValueKind.Number => el.TryGetInt32(out var i) ? i != 0 : defaultValue,
                JsonValueKind.String => bool.TryParse(el.GetString(), out var b) ? b : el.GetString() == "1" || (el.GetString() == "0" ? false : defaultValue),
                _                   => defaultValue,
            }
            : defaultValue;
}
