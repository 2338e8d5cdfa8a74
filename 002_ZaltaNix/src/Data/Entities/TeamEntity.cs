/*
 * Team settings record whose properties map to snake_case columns through [Column]. Most members
 * are feature or UI flags. Initializers set the values a new instance starts with; some flags
 * default to true and others to false, so a new team starts with mixed settings.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ZaltaNix.Data.Entities;

public class TeamEntity
{
    /// <summary>
    /// Every property has an explicit [Column] name, and several names differ from the property
    /// name, so renaming a property does not rename its column.
    /// </summary>
    [Column("id")]
    public int Id { get; set; }

    /// <summary>
    /// Starts true, so a newly built entity counts as active.
    /// </summary>
    [Column("is_active")]
    public bool IsActive { get; set; } = true;

    [Column("name")]
    public string Name { get; set; } = string.Empty;

    [Column("slug")]
    public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// CrmName is nullable, while CrmProvider and CrmProviderName default to empty strings, so code
    /// testing for a missing provider must check for "" rather than null.
    /// </summary>
    [Column("crm_name")]
    public string? CrmName { get; set; }

    [Column("crm_provider")]
    public string CrmProvider { get; set; } = string.Empty;

    [Column("crm_provider_name")]
    public string CrmProviderName { get; set; } = string.Empty;

    [Column("calendar_enabled")]
    public bool CalendarEnabled { get; set; }

    [Column("content_enabled")]
    public bool ContentEnabled { get; set; }

    [Column("crm_enabled")]
    public bool CrmEnabled { get; set; }

    [Column("events_enabled")]
    public bool EventsEnabled { get; set; }

    [Column("forms_enabled")]
    public bool FormsEnabled { get; set; }

    /// <summary>
    /// Starts true, unlike the other *_enabled flags around it.
    /// </summary>
    [Column("member_folders")]
    public bool MemberFolders { get; set; } = true;

    [Column("messages_enabled")]
    public bool MessagesEnabled { get; set; }

    [Column("scanner_enabled")]
    public bool ScannerEnabled { get; set; }

    [Column("scanned_contacts_enabled")]
    public bool ScannedContactsEnabled { get; set; }

    [Column("sending_emails_enabled")]
    public bool SendingEmailsEnabled { get; set; }

    /// <summary>
    /// Separate from SendingEmailsEnabled; both flags are stored independently, and nothing here
    /// links them.
    /// </summary>
    [Column("members_can_send_emails")]
    public bool MembersCanSendEmails { get; set; }

    [Column("schedule_emails_enabled")]
    public bool ScheduleEmailsEnabled { get; set; }

    [Column("campaigns_enabled")]
    public bool CampaignsEnabled { get; set; }

    [Column("engagement_score_enabled")]
    public bool EngagementScoreEnabled { get; set; }

    [Column("email_fragments_enabled")]
    public bool EmailFragmentsEnabled { get; set; }

    [Column("push_notifications_enabled")]
    public bool PushNotificationsEnabled { get; set; }

    [Column("is_support_custom")]
    public bool IsSupportCustom { get; set; }

    /// <summary>
    /// Nullable free text stored alongside IsSupportCustom; the entity does not require one when
    /// the other is set.
    /// </summary>
    [Column("support_instructions")]
    public string? SupportInstructions { get; set; }

    /// <summary>
    /// The column name includes in_app while the property drops it, and the same pattern applies to
    /// several Show* members below.
    /// </summary>
    [Column("show_crm_button_in_app")]
    public bool ShowCRMButton { get; set; } = true;

    [Column("show_user_contacts_button_in_app")]
    public bool ShowContactsButton { get; set; } = true;

    [Column("show_search_in_app")]
    public bool ShowSearch { get; set; } = true;

    [Column("send_email_button_enabled")]
    public bool SendEmailButtonEnabled { get; set; } = true;

    [Column("playlists_enabled")]
    public bool PlaylistsEnabled { get; set; }

    [Column("presentation_annotations_enabled")]
    public bool PresentationAnnotationsEnabled { get; set; }

    [Column("powerpoint_enabled")]
    public bool PowerpointEnabled { get; set; }

    [Column("excel_enabled")]
    public bool ExcelEnabled { get; set; }

    [Column("word_enabled")]
    public bool WordEnabled { get; set; }

    [Column("quickshare_app_enabled")]
    public bool QuickshareAppEnabled { get; set; }

    [Column("quickshare_link_enabled")]
    public bool QuickshareLinkEnabled { get; set; }

    [Column("show_customer_button_in_app")]
    public bool ShowCustomerButtonInApp { get; set; }

    /// <summary>
    /// PromptForCustomerTimeoutMinutes further down starts at 60, while this flag starts false.
    /// </summary>
    [Column("prompt_for_customer_before_session")]
    public bool PromptForCustomerBeforeSession { get; set; }

    [Column("show_open_presentation_button_in_app")]
    public bool ShowOpenPresentationButton { get; set; }

    /// <summary>
    /// Starts true, while ScannerEnabled above starts false; the two are separate columns.
    /// </summary>
    [Column("show_scanner_in_app")]
    public bool ShowScannerButton { get; set; } = true;

    [Column("sender_qr_code_enabled")]
    public bool SenderQRCodeEnabled { get; set; }

    [Column("show_feedback_in_app")]
    public bool ShowFeedbackButton { get; set; } = true;

    [Column("show_calendar_in_app")]
    public bool ShowCalendarButton { get; set; } = true;

    [Column("members_can_create_contacts")]
    public bool MembersCanCreateContacts { get; set; }

    [Column("admins_can_create_contacts")]
    public bool AdminsCanCreateContacts { get; set; }

    [Column("haystack_enabled")]
    public bool HaystackEnabled { get; set; }

    /// <summary>
    /// The user_contact_* flags switch individual contact fields on or off; the UserContactEntity
    /// properties they name sit in that class.
    /// </summary>
    [Column("user_contact_address_enabled")]
    public bool UserContactAddressEnabled { get; set; }

    [Column("user_contact_us_state_required")]
    public bool UserContactUsStateRequired { get; set; }

    [Column("user_contact_company_name_enabled")]
    public bool UserContactCompanyNameEnabled { get; set; }

    [Column("user_contact_external_id_enabled")]
    public bool UserContactExternalIdEnabled { get; set; }

    [Column("user_contact_lead_source_enabled")]
    public bool UserContactLeadSourceEnabled { get; set; }

    [Column("user_contact_level_enabled")]
    public bool UserContactLevelEnabled { get; set; }

    [Column("user_contact_mdm_enabled")]
    public bool UserContactMdmEnabled { get; set; }

    [Column("user_contact_medical_fields_enabled")]
    public bool UserContactMedicalFieldsEnabled { get; set; }

    [Column("user_contact_segment_enabled")]
    public bool UserContactSegmentEnabled { get; set; }

    [Column("user_contact_territory_enabled")]
    public bool UserContactTerritoryEnabled { get; set; }

    [Column("user_contact_tier_enabled")]
    public bool UserContactTierEnabled { get; set; }

    [Column("user_contact_type_enabled")]
    public bool UserContactTypeEnabled { get; set; }

    [Column("user_contact_role_enabled")]
    public bool UserContactRoleEnabled { get; set; }

    /// <summary>
    /// Both sharing flags start true.
    /// </summary>
    [Column("sharing_notifications_enabled")]
    public bool SharingNotificationsEnabled { get; set; } = true;

    [Column("sharing_reminders_enabled")]
    public bool SharingRemindersEnabled { get; set; } = true;

    /// <summary>
    /// The column name carries no unit; only the property name says minutes. It starts at 60.
    /// </summary>
    [Column("prompt_for_customer_timeout")]
    public int PromptForCustomerTimeoutMinutes { get; set; } = 60;

    [Column("sync_crm_automatically_in_app")]
    public bool SyncCRMAutomatically { get; set; } = true;

    [Column("check_for_updates_desktop")]
    public bool CheckForUpdatesDesktop { get; set; } = true;

    [Column("bookmarks_enabled")]
    public bool BookmarksEnabled { get; set; } = true;

    /// <summary>
    /// Has a default text, but because the property is nullable a stored null can replace it.
    /// </summary>
    [Column("haystack_disclaimer")]
    public string? HaystackDisclaimer { get; set; } = "AI can make mistakes. Please double-check responses.";
}
