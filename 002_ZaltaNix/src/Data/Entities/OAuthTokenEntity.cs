/*
 * Holds one user's OAuth token flags and expiry; each Column attribute ties a property to a fixed
 * snake_case column, so renaming a property keeps the stored column name.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ZaltaNix.Data.Entities;

/// <summary>
/// OAuth token state for a user: provider, CRM/Salesforce/sandbox flags and expiry.
/// </summary>
public sealed class OAuthTokenEntity
{
    [Column("provider")]
    public string Provider { get; set; } = string.Empty;

    [Column("id")]
    public int Id { get; set; }

    [Column("user_id")]
    public int UserId { get; set; }

    [Column("is_crm")]
    public bool IsCrm { get; set; }

    [Column("is_salesforce")]
    public bool IsSalesforce { get; set; }

    [Column("is_sandbox")]
    public bool IsSandbox { get; set; }

    [Column("is_expired")]
    public bool IsExpired { get; set; }

    /// <summary>
    /// Kept apart from IsExpired; nothing here derives one from the other.
    /// </summary>
    [Column("expires_at")]
    public DateTime? ExpiresAt { get; set; }
}
