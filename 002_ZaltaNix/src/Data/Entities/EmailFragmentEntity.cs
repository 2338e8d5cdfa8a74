namespace ZaltaNix.Data.Entities;

/// <summary>
/// Email fragment mirrored locally for the email fragment picker, one row per fragment of the team.
/// <para>
/// <see cref="UpdatedAt"/> is used for stale-cache detection.
/// </para>
/// </summary>
public sealed class EmailFragmentEntity
{
    // ==================== Identity & Metadata ====================

    public int Id { get; set; }
    /// <summary>
    /// Team the fragment belongs to; one row per fragment per team.
    /// </summary>
    public int TeamId { get; set; }
    /// <summary>
    /// Internal name; DisplayName is the label shown when present.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// URL-style key of the fragment.
    /// </summary>
    public string Slug { get; set; } = string.Empty;
    /// <summary>
    /// Raw server status text, kept apart from the boolean flags.
    /// </summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Server-provided active flag. Defaults true.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Display label for the fragment, distinct from <see cref="Name"/>.
    /// </summary>
    public string? DisplayName { get; set; }

    // ==================== Content & Media ====================

    /// <summary>
    /// HTML content of the fragment.
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// Asset id from the API.
    /// </summary>
    public string? AssetId { get; set; }

    // ==================== Vault Document ====================

    /// <summary>
    /// Raw <c>vault_doc</c> JSON. Null for normal fragments.
    /// </summary>
    public string? VaultDocJson { get; set; }

    // ==================== Lifecycle & Attribution ====================

    /// <summary>
    /// Inactive flag from the API.
    /// </summary>
    public bool IsInactive { get; set; }

    /// <summary>
    /// Whether the fragment has expired.
    /// </summary>
    public bool IsExpired { get; set; }

    /// <summary>
    /// Null when the fragment has no expiry; IsExpired is stored separately and not derived from
    /// this value.
    /// </summary>
    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// Row creation timestamp.
    /// </summary>
    public DateTime? CreatedAt { get; set; }

    /// <summary>
    /// Last update timestamp. Drives stale-cache detection.
    /// </summary>
    public DateTime? UpdatedAt { get; set; }
}
