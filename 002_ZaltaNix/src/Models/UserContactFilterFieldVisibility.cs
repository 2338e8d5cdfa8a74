namespace ZaltaNix.Models;

/// <param name="ShowContactType">When true, show the user-contact filter field for this capability.</param>
/// <param name="ShowContactRole">When true, show the user-contact filter field for this capability.</param>
/// <param name="ShowLevel">When true, show the user-contact filter field for this capability.</param>
/// <param name="ShowTerritory">When true, show the user-contact filter field for this capability.</param>
/// <param name="ShowMedical">When true, show the user-contact filter field for this capability.</param>
/// <param name="ShowExternalId">When true, show the user-contact filter field for this capability.</param>
/// <param name="ShowLeadSource">When true, show the user-contact filter field for this capability.</param>
/// <param name="ShowSegment">When true, show the user-contact filter field for this capability.</param>
/// <param name="ShowTier">When true, show the user-contact filter field for this capability.</param>
/// <param name="ShowAddress">When true, show the address subsection in the filter dialog.</param>
/// <param name="ShowDeliverability">When true, show the email deliverability filter chip.</param>
public sealed record UserContactFilterFieldVisibility(
    bool ShowContactType,
    bool ShowContactRole,
    bool ShowLevel,
    bool ShowTerritory,
    bool ShowMedical,
    bool ShowExternalId,
    bool ShowLeadSource,
    bool ShowSegment,
    bool ShowTier,
    bool ShowAddress,
    bool ShowDeliverability)
{
    /// <summary>
    /// Every field shown; useful where no team capabilities apply, since each flag is true.
    /// </summary>
    public static UserContactFilterFieldVisibility All { get; } = new(
        ShowContactType: true,
        ShowContactRole: true,
        ShowLevel: true,
        ShowTerritory: true,
        ShowMedical: true,
        ShowExternalId: true,
        ShowLeadSource: true,
        ShowSegment: true,
        ShowTier: true,
        ShowAddress: true,
        ShowDeliverability: true);

    /// <summary>
    /// Professional subsection is shown when at least one of its fields is visible, so hiding both
    /// Level and Territory hides the whole group.
    /// </summary>
    public bool ShowProfessionalSection => ShowLevel || ShowTerritory;

    /// <summary>
    /// Extras subsection follows the same rule: it is hidden only when all four of its fields are
    /// hidden.
    /// </summary>
    public bool ShowExtrasSection => ShowExternalId || ShowLeadSource || ShowSegment || ShowTier;

    /// <summary>
    /// Deliverability is gated by the caller's email-verification ability rather than a team
    /// capability; every other flag maps one-to-one from caps.
    /// </summary>
    public static UserContactFilterFieldVisibility From(
        ZaltaNix.Contracts.TeamCapabilities caps,
        bool canVerifyEmails) => new(
        ShowContactType: caps.UserContactTypeEnabled,
        ShowContactRole: caps.UserContactRoleEnabled,
        ShowLevel: caps.UserContactLevelEnabled,
        ShowTerritory: caps.UserContactTerritoryEnabled,
        ShowMedical: caps.UserContactMedicalFieldsEnabled,
        ShowExternalId: caps.UserContactExternalIdEnabled,
        ShowLeadSource: caps.UserContactLeadSourceEnabled,
        ShowSegment: caps.UserContactSegmentEnabled,
        ShowTier: caps.UserContactTierEnabled,
        ShowAddress: caps.UserContactAddressEnabled,
        ShowDeliverability: canVerifyEmails);
}
