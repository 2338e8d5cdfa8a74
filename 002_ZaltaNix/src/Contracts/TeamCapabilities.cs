using ZaltaNix.Helpers;

namespace ZaltaNix.Contracts;

/// <summary>
/// Per-team write-capability switches that gate UI elements inside the active
/// workspace. Snapshot of these per-team properties so pages do not have to
/// reach into global state every time they need to gate something.
/// </summary>
/// <param name="MembersCanCreateContacts">True when members (non-owner / non-admin) may create team contacts.</param>
/// <param name="AdminsCanCreateContacts">True when admins/co-owners (non-owner) may create team contacts.</param>
/// <param name="IsTeamMember">True for non-owners on a team workspace (not Personal).</param>
/// <param name="CrmDisplayName">Resolved CRM vocabulary for list/detail/edit chrome.</param>
/// <param name="DefaultGreetingType">Team default greeting mode.</param>
/// <param name="ScheduleEmailsEnabled">Team-gated: presentation email scheduler entry point.</param>
/// <param name="CampaignsEnabled">Team-gated: campaigns navigation and enrollment.</param>
/// <param name="EngagementScoreEnabled">Team-gated: user engagement score leaderboard nav.</param>
/// <param name="PowerpointEnabled">Office integration.</param>
/// <param name="ExcelEnabled">Office integration.</param>
/// <param name="WordEnabled">Office integration.</param>
/// <param name="PlaylistsEnabled">Team-gated: playlists.</param>
public sealed record TeamCapabilities(
    bool MembersCanCreateContacts,
    bool AdminsCanCreateContacts,
    bool IsTeamMember,
    string? CrmDisplayName,
    string? DefaultGreetingType,
    bool UserContactAddressEnabled,
    bool UserContactCompanyNameEnabled,
    bool UserContactMedicalFieldsEnabled,
    bool UserContactLeadSourceEnabled,
    bool UserContactLevelEnabled,
    bool UserContactTierEnabled,
    bool UserContactSegmentEnabled,
    bool UserContactTypeEnabled,
    bool UserContactRoleEnabled,
    bool UserContactTerritoryEnabled,
    bool UserContactExternalIdEnabled,
    bool BookmarksEnabled,
    bool PresentationAnnotationsEnabled,
    bool ScheduleEmailsEnabled,
    bool CampaignsEnabled,
    bool EngagementScoreEnabled,
    bool PowerpointEnabled,
    bool ExcelEnabled,
    bool WordEnabled,
    bool UserContactUsStateRequired = false,
    bool PlaylistsEnabled = false)
{
    /// <summary>True when the current role may create contacts.</summary>
    public bool CanCreateContacts =>
        UserContactCreateAccess.CanCreateContacts(IsTeamMember, MembersCanCreateContacts, AdminsCanCreateContacts);

    /// <summary>Fail-open defaults used before login / when the server omits the field.</summary>
    public static TeamCapabilities Defaults { get; } = new(
        MembersCanCreateContacts: true,
        AdminsCanCreateContacts: true,
        IsTeamMember: true,
        CrmDisplayName: null,
        DefaultGreetingType: null,
        UserContactAddressEnabled: true,
        UserContactCompanyNameEnabled: true,
        UserContactMedicalFieldsEnabled: true,
        UserContactLeadSourceEnabled: false,
        UserContactLevelEnabled: false,
        UserContactTierEnabled: false,
        UserContactSegmentEnabled: false,
        UserContactTypeEnabled: false,
        UserContactRoleEnabled: false,
        UserContactTerritoryEnabled: false,
        UserContactExternalIdEnabled: false,
        BookmarksEnabled: true,
        PresentationAnnotationsEnabled: false,
        ScheduleEmailsEnabled: false,
        CampaignsEnabled: false,
        EngagementScoreEnabled: false,
        PowerpointEnabled: false,
        ExcelEnabled: false,
        WordEnabled: false,
        UserContactUsStateRequired: false,
        PlaylistsEnabled: false);
}
