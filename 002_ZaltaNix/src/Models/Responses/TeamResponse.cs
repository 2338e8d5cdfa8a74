/*
 * Holds a team's settings as read from JSON, mostly feature flags and in-app button toggles, and
 * copies them onto a TeamEntity through ToEntity. Deserialization sets only the keys present in
 * the payload, so a missing key leaves a property at its initializer. That is true for flags
 * written with "= true", false for the other flags, empty text or null for strings, and 60 for the
 * customer prompt timeout. ToEntity copies field by field with no conversion, so a property added
 * here reaches the entity only if it is also assigned there.
 */
using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Models.Responses
{
    public class TeamResponse
    {
        /// <summary>
        /// Keys are the API's snake_case names. Renaming a C# property keeps its wire name, but
        /// changing the string stops it binding to the payload key.
        /// </summary>
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Defaults to true, so a team payload without is_active is treated as active.
        /// </summary>
        [JsonPropertyName("is_active")]
        public bool IsActive { get; set; } = true;

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("slug")]
        public string Slug { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so a missing key or a JSON null leaves it null. CrmProvider and
        /// CrmProviderName below fall back to empty text instead.
        /// </summary>
        [JsonPropertyName("crm_name")]
        public string? CrmName { get; set; }

        [JsonPropertyName("crm_provider")]
        public string CrmProvider { get; set; } = string.Empty;

        [JsonPropertyName("crm_provider_name")]
        public string CrmProviderName { get; set; } = string.Empty;

        /// <summary>
        /// Member folders default on when the key is missing.
        /// </summary>
        [JsonPropertyName("member_folders")]
        public bool MemberFolders { get; set; } = true;

        /// <summary>
        /// The C# name drops the "_in_app" part of the key. Like the two properties after it, it
        /// defaults to true.
        /// </summary>
        [JsonPropertyName("show_crm_button_in_app")]
        public bool ShowCRMButton { get; set; } = true;

        [JsonPropertyName("show_user_contacts_button_in_app")]
        public bool ShowContactsButton { get; set; } = true;

        [JsonPropertyName("show_search_in_app")]
        public bool ShowSearch { get; set; } = true;

        /// <summary>
        /// From here, flags without an initializer read as false when their key is absent. A JSON
        /// null for any non-nullable bool makes System.Text.Json throw rather than fall back to the
        /// default.
        /// </summary>
        [JsonPropertyName("calendar_enabled")]
        public bool CalendarEnabled { get; set; }

        [JsonPropertyName("content_enabled")]
        public bool ContentEnabled { get; set; }

        [JsonPropertyName("crm_enabled")]
        public bool CrmEnabled { get; set; }

        [JsonPropertyName("events_enabled")]
        public bool EventsEnabled { get; set; }

        [JsonPropertyName("forms_enabled")]
        public bool FormsEnabled { get; set; }

        [JsonPropertyName("messages_enabled")]
        public bool MessagesEnabled { get; set; }

        [JsonPropertyName("scanner_enabled")]
        public bool ScannerEnabled { get; set; }

        [JsonPropertyName("scanned_contacts_enabled")]
        public bool ScannedContactsEnabled { get; set; }

        /// <summary>
        /// Sending emails and members sending emails are separate keys, and both default to false.
        /// </summary>
        [JsonPropertyName("sending_emails_enabled")]
        public bool SendingEmailsEnabled { get; set; }

        [JsonPropertyName("members_can_send_emails")]
        public bool MembersCanSendEmails { get; set; }

        /// <summary>
        /// Defaults to true, unlike the sending flags around it, so the button setting is on unless
        /// the payload turns it off.
        /// </summary>
        [JsonPropertyName("send_email_button_enabled")]
        public bool SendEmailButtonEnabled { get; set; } = true;

        [JsonPropertyName("schedule_emails_enabled")]
        public bool ScheduleEmailsEnabled { get; set; }

        /// <summary>
        /// Campaigns, engagement score and email fragments all default to false when absent.
        /// </summary>
        [JsonPropertyName("campaigns_enabled")]
        public bool CampaignsEnabled { get; set; }

        [JsonPropertyName("engagement_score_enabled")]
        public bool EngagementScoreEnabled { get; set; }

        [JsonPropertyName("email_fragments_enabled")]
        public bool EmailFragmentsEnabled { get; set; }

        /// <summary>
        /// This and the next two Show...Button properties bind to show_*_in_app keys and default to
        /// true.
        /// </summary>
        [JsonPropertyName("show_scanner_in_app")]
        public bool ShowScannerButton { get; set; } = true;

        [JsonPropertyName("show_feedback_in_app")]
        public bool ShowFeedbackButton { get; set; } = true;

        [JsonPropertyName("show_calendar_in_app")]
        public bool ShowCalendarButton { get; set; } = true;

        /// <summary>
        /// Both sharing settings default to true.
        /// </summary>
        [JsonPropertyName("sharing_notifications_enabled")]
        public bool SharingNotificationsEnabled { get; set; } = true;

        [JsonPropertyName("sharing_reminders_enabled")]
        public bool SharingRemindersEnabled { get; set; } = true;

        /// <summary>
        /// Push notifications default to false, unlike the sharing settings above.
        /// </summary>
        [JsonPropertyName("push_notifications_enabled")]
        public bool PushNotificationsEnabled { get; set; }

        /// <summary>
        /// Defaults to true when the key is missing.
        /// </summary>
        [JsonPropertyName("check_for_updates_desktop")]
        public bool CheckForUpdatesDesktop { get; set; } = true;

        [JsonPropertyName("is_support_custom")]
        public bool IsSupportCustom { get; set; }

        /// <summary>
        /// Nullable, so a missing key or a JSON null both leave it null. ToEntity passes that null
        /// through.
        /// </summary>
        [JsonPropertyName("support_instructions")]
        public string? SupportInstructions { get; set; }

        /// <summary>
        /// Bookmarks default on, while playlists, annotations and the Office flags after it default
        /// off.
        /// </summary>
        [JsonPropertyName("bookmarks_enabled")]
        public bool BookmarksEnabled { get; set; } = true;

        [JsonPropertyName("playlists_enabled")]
        public bool PlaylistsEnabled { get; set; }

        [JsonPropertyName("presentation_annotations_enabled")]
        public bool PresentationAnnotationsEnabled { get; set; }

        [JsonPropertyName("powerpoint_enabled")]
        public bool PowerpointEnabled { get; set; }

        [JsonPropertyName("excel_enabled")]
        public bool ExcelEnabled { get; set; }

        [JsonPropertyName("word_enabled")]
        public bool WordEnabled { get; set; }

        [JsonPropertyName("quickshare_app_enabled")]
        public bool QuickshareAppEnabled { get; set; }

        [JsonPropertyName("quickshare_link_enabled")]
        public bool QuickshareLinkEnabled { get; set; }

        [JsonPropertyName("show_customer_button_in_app")]
        public bool ShowCustomerButtonInApp { get; set; }

        [JsonPropertyName("prompt_for_customer_before_session")]
        public bool PromptForCustomerBeforeSession { get; set; }

        /// <summary>
        /// Binds to prompt_for_customer_timeout, whose key has no unit. 60 is used when the key is
        /// missing, and the value is copied to the entity with no range check.
        /// </summary>
        [JsonPropertyName("prompt_for_customer_timeout")]
        public int PromptForCustomerTimeoutMinutes { get; set; } = 60;

        /// <summary>
        /// Defaults to true. The key ends in _in_app, but the property name does not.
        /// </summary>
        [JsonPropertyName("sync_crm_automatically_in_app")]
        public bool SyncCRMAutomatically { get; set; } = true;

        [JsonPropertyName("show_open_presentation_button_in_app")]
        public bool ShowOpenPresentationButton { get; set; }

        /// <summary>
        /// Sender QR code and both contact-creation permissions default to false.
        /// </summary>
        [JsonPropertyName("sender_qr_code_enabled")]
        public bool SenderQRCodeEnabled { get; set; }

        [JsonPropertyName("members_can_create_contacts")]
        public bool MembersCanCreateContacts { get; set; }

        [JsonPropertyName("admins_can_create_contacts")]
        public bool AdminsCanCreateContacts { get; set; }

        [JsonPropertyName("email_verification_enabled")]
        public bool EmailVerificationEnabled { get; set; }

        [JsonPropertyName("haystack_enabled")]
        public bool HaystackEnabled { get; set; }

        /// <summary>
        /// A missing key leaves this default text. A key with a string replaces it, and a JSON null
        /// sets it to null despite the non-nullable type.
        /// </summary>
        [JsonPropertyName("haystack_disclaimer")]
        public string HaystackDisclaimer { get; set; } = "AI can make mistakes. Please double-check responses.";

        [JsonPropertyName("metabase_enabled")]
        public bool MetabaseEnabled { get; set; }

        /// <summary>
        /// Every user_contact_* flag defaults to false when absent.
        /// </summary>
        [JsonPropertyName("user_contact_address_enabled")]
        public bool UserContactAddressEnabled { get; set; }

        [JsonPropertyName("user_contact_us_state_required")]
        public bool UserContactUsStateRequired { get; set; }

        [JsonPropertyName("user_contact_company_name_enabled")]
        public bool UserContactCompanyNameEnabled { get; set; }

        [JsonPropertyName("user_contact_external_id_enabled")]
        public bool UserContactExternalIdEnabled { get; set; }

        [JsonPropertyName("user_contact_lead_source_enabled")]
        public bool UserContactLeadSourceEnabled { get; set; }

        [JsonPropertyName("user_contact_level_enabled")]
        public bool UserContactLevelEnabled { get; set; }

        [JsonPropertyName("user_contact_mdm_enabled")]
        public bool UserContactMdmEnabled { get; set; }

        [JsonPropertyName("user_contact_medical_fields_enabled")]
        public bool UserContactMedicalFieldsEnabled { get; set; }

        [JsonPropertyName("user_contact_segment_enabled")]
        public bool UserContactSegmentEnabled { get; set; }

        [JsonPropertyName("user_contact_territory_enabled")]
        public bool UserContactTerritoryEnabled { get; set; }

        [JsonPropertyName("user_contact_tier_enabled")]
        public bool UserContactTierEnabled { get; set; }

        [JsonPropertyName("user_contact_type_enabled")]
        public bool UserContactTypeEnabled { get; set; }

        [JsonPropertyName("user_contact_role_enabled")]
        public bool UserContactRoleEnabled { get; set; }

        /// <summary>
        /// Builds a new TeamEntity on each call and assigns properties by name. Strings and the
        /// timeout are passed on as read, so a null CrmName or SupportInstructions carries over
        /// unchanged.
        /// </summary>
        public TeamEntity ToEntity()
        {
            return new TeamEntity
            {
                Id = Id,
                IsActive = IsActive,
                Name = Name,
                Slug = Slug,
                CrmName = CrmName,
                CrmProvider = CrmProvider,
                CrmProviderName = CrmProviderName,
                MemberFolders = MemberFolders,
                ShowCRMButton = ShowCRMButton,
                ShowContactsButton = ShowContactsButton,
                ShowSearch = ShowSearch,
                CalendarEnabled = CalendarEnabled,
                ContentEnabled = ContentEnabled,
                CrmEnabled = CrmEnabled,
                EventsEnabled = EventsEnabled,
                FormsEnabled = FormsEnabled,
                MessagesEnabled = MessagesEnabled,
                ScannerEnabled = ScannerEnabled,
                ScannedContactsEnabled = ScannedContactsEnabled,
                SendingEmailsEnabled = SendingEmailsEnabled,
                MembersCanSendEmails = MembersCanSendEmails,
                SendEmailButtonEnabled = SendEmailButtonEnabled,
                ScheduleEmailsEnabled = ScheduleEmailsEnabled,
                CampaignsEnabled = CampaignsEnabled,
                EngagementScoreEnabled = EngagementScoreEnabled,
                EmailFragmentsEnabled = EmailFragmentsEnabled,
                ShowScannerButton = ShowScannerButton,
                ShowFeedbackButton = ShowFeedbackButton,
                ShowCalendarButton = ShowCalendarButton,
                SharingNotificationsEnabled = SharingNotificationsEnabled,
                SharingRemindersEnabled = SharingRemindersEnabled,
                PushNotificationsEnabled = PushNotificationsEnabled,
                CheckForUpdatesDesktop = CheckForUpdatesDesktop,
                IsSupportCustom = IsSupportCustom,
                SupportInstructions = SupportInstructions,
                BookmarksEnabled = BookmarksEnabled,
                PlaylistsEnabled = PlaylistsEnabled,
                PresentationAnnotationsEnabled = PresentationAnnotationsEnabled,
                PowerpointEnabled = PowerpointEnabled,
                ExcelEnabled = ExcelEnabled,
                WordEnabled = WordEnabled,
                QuickshareAppEnabled = QuickshareAppEnabled,
                QuickshareLinkEnabled = QuickshareLinkEnabled,
                ShowCustomerButtonInApp = ShowCustomerButtonInApp,
                PromptForCustomerBeforeSession = PromptForCustomerBeforeSession,
                PromptForCustomerTimeoutMinutes = PromptForCustomerTimeoutMinutes,
                SyncCRMAutomatically = SyncCRMAutomatically,
                ShowOpenPresentationButton = ShowOpenPresentationButton,
                SenderQRCodeEnabled = SenderQRCodeEnabled,
                MembersCanCreateContacts = MembersCanCreateContacts,
                AdminsCanCreateContacts = AdminsCanCreateContacts,
                HaystackEnabled = HaystackEnabled,
                HaystackDisclaimer = HaystackDisclaimer,
                UserContactAddressEnabled = UserContactAddressEnabled,
                UserContactUsStateRequired = UserContactUsStateRequired,
                UserContactCompanyNameEnabled = UserContactCompanyNameEnabled,
                UserContactExternalIdEnabled = UserContactExternalIdEnabled,
                UserContactLeadSourceEnabled = UserContactLeadSourceEnabled,
                UserContactLevelEnabled = UserContactLevelEnabled,
                UserContactMdmEnabled = UserContactMdmEnabled,
                UserContactMedicalFieldsEnabled = UserContactMedicalFieldsEnabled,
                UserContactSegmentEnabled = UserContactSegmentEnabled,
                UserContactTerritoryEnabled = UserContactTerritoryEnabled,
                UserContactTierEnabled = UserContactTierEnabled,
                UserContactTypeEnabled = UserContactTypeEnabled,
                UserContactRoleEnabled = UserContactRoleEnabled
            };
        }
    }
}
