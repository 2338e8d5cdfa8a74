/*
 * Exposes localized UI text as static string properties, each of which passes its own key string
 * to Get on every read. Get asks one shared ResourceManager for that key in the given culture, or
 * in the current UI culture when no culture is passed. When no resource file in the fallback chain
 * holds the key, Get returns the key itself. Format builds on Get and then fills in arguments,
 * using the current UI culture for number and date formatting. The class stores no looked-up text,
 * so every result follows whatever CurrentUICulture holds at the moment of that call.
 */
using System.Globalization;
using System.Resources;

namespace ZaltaNix.Localization
{
    /// <summary>
    /// Typed keys over the generated <c>Strings.resx</c>. Prefer these; <see cref="Get"/>
    /// remains for dynamic/testing lookup.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Each property is a one-line wrapper whose string literal must match a key in the
        /// resource file exactly, including case, because ResourceManager compares case-sensitively
        /// unless IgnoreCase is set. Only the literal drives the lookup; the property name plays no
        /// part. A misspelt literal raises no error: GetString returns null and Get hands back the
        /// literal, so a typo such as "App_DisplayNam" would put the text App_DisplayNam on screen.
        /// </summary>
        public static string App_DisplayName => Get("App_DisplayName");
        /// <summary>
        /// These are computed properties, not cached fields. Reading Network_Offline_Title twice
        /// under two different UI cultures can return two different strings, and each read repeats
        /// the resource lookup.
        /// </summary>
        public static string Network_Offline_Title => Get("Network_Offline_Title");
        public static string Network_Offline_Message => Get("Network_Offline_Message");
        public static string Network_NotConnected => Get("Network_NotConnected");
        public static string Network_TimedOut => Get("Network_TimedOut");
        public static string Network_Generic => Get("Network_Generic");
        public static string Network_Tls => Get("Network_Tls");
        public static string Content_CatalogTls => Get("Content_CatalogTls");
        public static string Network_CouldNotRefresh => Get("Network_CouldNotRefresh");
        /// <summary>
        /// Adding a key takes both a property here and an entry in the resource file. A property
        /// whose key has no entry in any culture compiles and runs, but it returns its own key
        /// name. The order of the properties has no effect on lookup.
        /// </summary>
        public static string Compose_SendFailed_Title => Get("Compose_SendFailed_Title");
        public static string Compose_SendFailed_NotAccepted => Get("Compose_SendFailed_NotAccepted");
        public static string Compose_SendFailed_Generic => Get("Compose_SendFailed_Generic");
        public static string Compose_SendFailed_Retry => Get("Compose_SendFailed_Retry");
        public static string Compose_SendFailed_Close => Get("Compose_SendFailed_Close");
        /// <summary>
        /// These properties never return null: a result is either the stored text or the key.
        /// Because ?? only reacts to null, a value stored as an empty string in the resource file
        /// comes back as an empty string and is not replaced by the key.
        /// </summary>
        public static string Common_OK => Get("Common_OK");
        public static string Common_Cancel => Get("Common_Cancel");
        public static string Common_Close => Get("Common_Close");
        public static string Common_Done => Get("Common_Done");
        public static string Common_Delete => Get("Common_Delete");
        public static string Common_Back => Get("Common_Back");
        public static string Common_Continue => Get("Common_Continue");
        public static string Common_Send => Get("Common_Send");
        public static string Common_Error => Get("Common_Error");
        public static string Common_Loading => Get("Common_Loading");
        public static string Common_Retry => Get("Common_Retry");
        public static string Viewer_ExternalLink_Title => Get("Viewer_ExternalLink_Title");
        public static string Viewer_ExternalLink_Online => Get("Viewer_ExternalLink_Online");
        public static string Viewer_ExternalLink_Offline => Get("Viewer_ExternalLink_Offline");
        public static string Viewer_ExternalLink_OpenAnyway => Get("Viewer_ExternalLink_OpenAnyway");
        public static string Viewer_Pdf_FileNotFound_Title => Get("Viewer_Pdf_FileNotFound_Title");
        public static string Viewer_Pdf_FileNotFound => Get("Viewer_Pdf_FileNotFound");
        public static string Viewer_Pdf_DownloadFailed => Get("Viewer_Pdf_DownloadFailed");
        /// <summary>
        /// The culture used is CultureInfo.CurrentUICulture of the thread or async flow making the
        /// read. A read made where the UI culture differs from the main thread's gets that other
        /// language.
        /// </summary>
        public static string Shell_Nav_Home => Get("Shell_Nav_Home");
        public static string Shell_Nav_ContentLibrary => Get("Shell_Nav_ContentLibrary");
        public static string Shell_Nav_Search => Get("Shell_Nav_Search");
        public static string Shell_Nav_All => Get("Shell_Nav_All");
        public static string Shell_Nav_New => Get("Shell_Nav_New");
        public static string Shell_Nav_Favorites => Get("Shell_Nav_Favorites");
        public static string Shell_Nav_MyContent => Get("Shell_Nav_MyContent");
        public static string Shell_Nav_Contacts => Get("Shell_Nav_Contacts");
        public static string Shell_Nav_SendEmails => Get("Shell_Nav_SendEmails");
        public static string Shell_Nav_EmailLists => Get("Shell_Nav_EmailLists");
        public static string Shell_Nav_Campaigns => Get("Shell_Nav_Campaigns");
        public static string Shell_Nav_SentEmails => Get("Shell_Nav_SentEmails");
        public static string Shell_Nav_TextMessages => Get("Shell_Nav_TextMessages");
        public static string Shell_Nav_Congresses => Get("Shell_Nav_Congresses");
        public static string Shell_Nav_ContactScanner => Get("Shell_Nav_ContactScanner");
        public static string Shell_Nav_Dashboard => Get("Shell_Nav_Dashboard");
        public static string Shell_Nav_Metabase => Get("Shell_Nav_Metabase");
        public static string Shell_Nav_AiAssistant => Get("Shell_Nav_AiAssistant");
        public static string Shell_Nav_Settings => Get("Shell_Nav_Settings");
        public static string Shell_Profile_Account => Get("Shell_Profile_Account");
        public static string Shell_Profile_ReportProblem => Get("Shell_Profile_ReportProblem");
        /// <summary>
        /// This property returns the stored text as it is, with nothing substituted. If that text
        /// holds placeholders, they come back unfilled. Filling them goes through Format with the
        /// same key string, or through string.Format applied to this value.
        /// </summary>
        public static string Shell_Profile_MenuNameFormat => Get("Shell_Profile_MenuNameFormat");
        public static string Shell_Profile_MenuHint => Get("Shell_Profile_MenuHint");
        public static string Shell_Profile_SwitchTeams => Get("Shell_Profile_SwitchTeams");
        public static string Shell_Header_Browse => Get("Shell_Header_Browse");
        public static string Shell_Header_People => Get("Shell_Header_People");
        public static string Shell_Header_Outreach => Get("Shell_Header_Outreach");
        public static string Shell_Header_Field => Get("Shell_Header_Field");
        public static string Shell_Header_Insights => Get("Shell_Header_Insights");
        public static string Shell_Sync_Title => Get("Shell_Sync_Title");
        public static string Shell_Sync_Message => Get("Shell_Sync_Message");
        public static string Shell_NetworkQuality_Title => Get("Shell_NetworkQuality_Title");
        public static string Shell_NetworkQuality_Message => Get("Shell_NetworkQuality_Message");
        public static string Shell_TeamSwitch_Title => Get("Shell_TeamSwitch_Title");
        public static string Shell_TeamSwitch_Failed => Get("Shell_TeamSwitch_Failed");
        public static string Shell_TeamSwitch_FailedMessage => Get("Shell_TeamSwitch_FailedMessage");
        public static string Shell_TeamSwitch_Loading => Get("Shell_TeamSwitch_Loading");
        public static string Shell_TeamSwitch_Done => Get("Shell_TeamSwitch_Done");
        public static string Content_FolderTree_Name => Get("Content_FolderTree_Name");
        public static string Content_FolderTree_Toggle => Get("Content_FolderTree_Toggle");
        public static string Content_FolderTree_Hide => Get("Content_FolderTree_Hide");
        public static string Content_FolderTree_Show => Get("Content_FolderTree_Show");
        public static string Settings_Title => Get("Settings_Title");
        public static string Settings_UserProfile_Title => Get("Settings_UserProfile_Title");
        public static string Settings_EditProfile => Get("Settings_EditProfile");
        public static string EditProfile_Save => Get("EditProfile_Save");
        public static string EditProfile_Saving => Get("EditProfile_Saving");
        public static string EditProfile_Photo => Get("EditProfile_Photo");
        public static string EditProfile_PhotoTitle => Get("EditProfile_PhotoTitle");
        public static string EditProfile_TakePhoto => Get("EditProfile_TakePhoto");
        public static string EditProfile_ChoosePhoto => Get("EditProfile_ChoosePhoto");
        public static string EditProfile_PhotoHint => Get("EditProfile_PhotoHint");
        public static string EditProfile_PhotoHintWithDelete => Get("EditProfile_PhotoHintWithDelete");
        public static string EditProfile_EncodeFailed => Get("EditProfile_EncodeFailed");
        public static string EditProfile_UploadFailed => Get("EditProfile_UploadFailed");
        public static string EditProfile_DeleteFailed => Get("EditProfile_DeleteFailed");
        public static string EditProfile_UpdateFailed => Get("EditProfile_UpdateFailed");
        public static string EditProfile_LoadFailed => Get("EditProfile_LoadFailed");
        public static string EditProfile_Validation => Get("EditProfile_Validation");
        public static string EditProfile_Updated => Get("EditProfile_Updated");
        public static string EditProfile_CaptureTitle => Get("EditProfile_CaptureTitle");
        public static string EditProfile_Capture => Get("EditProfile_Capture");
        public static string EditProfile_CameraUnavailable => Get("EditProfile_CameraUnavailable");
        public static string EditProfile_ChooseFilter => Get("EditProfile_ChooseFilter");
        public static string EditProfile_SectionName => Get("EditProfile_SectionName");
        public static string EditProfile_FirstName => Get("EditProfile_FirstName");
        public static string EditProfile_LastName => Get("EditProfile_LastName");
        public static string EditProfile_SectionContact => Get("EditProfile_SectionContact");
        public static string EditProfile_Email => Get("EditProfile_Email");
        public static string EditProfile_Phone => Get("EditProfile_Phone");
        public static string EditProfile_SectionProfessional => Get("EditProfile_SectionProfessional");
        public static string EditProfile_JobTitle => Get("EditProfile_JobTitle");
        public static string EditProfile_CalendarUrl => Get("EditProfile_CalendarUrl");
        public static string EditProfile_SectionLocation => Get("EditProfile_SectionLocation");
        public static string EditProfile_Country => Get("EditProfile_Country");
        public static string EditProfile_Region => Get("EditProfile_Region");
        public static string EditProfile_District => Get("EditProfile_District");
        public static string EditProfile_Territory => Get("EditProfile_Territory");
        public static string EditProfile_DiscardTitle => Get("EditProfile_DiscardTitle");
        public static string EditProfile_DiscardMessage => Get("EditProfile_DiscardMessage");
        public static string EditProfile_Discard => Get("EditProfile_Discard");
        public static string Settings_SwitchTeam => Get("Settings_SwitchTeam");
        public static string Settings_Preferences_Title => Get("Settings_Preferences_Title");
        public static string Settings_Appearance_Title => Get("Settings_Appearance_Title");
        public static string Settings_Appearance_System => Get("Settings_Appearance_System");
        public static string Settings_Appearance_Light => Get("Settings_Appearance_Light");
        public static string Settings_Appearance_Dark => Get("Settings_Appearance_Dark");
        /// <summary>
        /// Nothing in this class signals a culture change. After CurrentUICulture is switched, the
        /// next property read returns the new language, but text already handed out and shown
        /// elsewhere keeps the old language until it is read again.
        /// </summary>
        public static string Settings_Language_Title => Get("Settings_Language_Title");
        public static string Settings_Language_System => Get("Settings_Language_System");
        public static string Settings_Language_RestartHint => Get("Settings_Language_RestartHint");
        public static string Settings_Language_RestartNow => Get("Settings_Language_RestartNow");
        public static string Settings_Desktop_Title => Get("Settings_Desktop_Title");
        public static string Settings_Taskbar_Title => Get("Settings_Taskbar_Title");
        public static string Settings_Taskbar_Help => Get("Settings_Taskbar_Help");
        public static string Settings_Taskbar_Pin => Get("Settings_Taskbar_Pin");
        public static string Settings_Taskbar_Pinned => Get("Settings_Taskbar_Pinned");
        public static string Settings_Taskbar_StatusCanPin => Get("Settings_Taskbar_StatusCanPin");
        public static string Settings_Taskbar_StatusPinned => Get("Settings_Taskbar_StatusPinned");
        public static string Settings_Taskbar_StatusNotAllowed => Get("Settings_Taskbar_StatusNotAllowed");
        public static string Settings_Taskbar_StatusNotSupported => Get("Settings_Taskbar_StatusNotSupported");
        public static string Settings_Taskbar_StatusUnknown => Get("Settings_Taskbar_StatusUnknown");
        public static string Settings_Taskbar_PinSuccess => Get("Settings_Taskbar_PinSuccess");
        public static string Settings_Taskbar_PinIncomplete => Get("Settings_Taskbar_PinIncomplete");
        public static string Settings_Taskbar_PinFailed => Get("Settings_Taskbar_PinFailed");
        public static string Settings_Updates_Title => Get("Settings_Updates_Title");
        public static string Settings_Sync_Title => Get("Settings_Sync_Title");
        public static string Settings_Sync_Frequency => Get("Settings_Sync_Frequency");
        public static string Settings_Sync_WhenReturn => Get("Settings_Sync_WhenReturn");
        public static string Settings_Sync_DueNow => Get("Settings_Sync_DueNow");
        public static string Settings_Sync_Next => Get("Settings_Sync_Next");
        public static string Settings_Sync_Footer => Get("Settings_Sync_Footer");
        public static string Settings_Sync_AllowMetered => Get("Settings_Sync_AllowMetered");
        public static string Settings_Sync_AllowMeteredHelp => Get("Settings_Sync_AllowMeteredHelp");
        public static string Settings_Network_Title => Get("Settings_Network_Title");
        public static string Settings_Network_QualityBanner => Get("Settings_Network_QualityBanner");
        public static string Settings_Network_QualityHelp => Get("Settings_Network_QualityHelp");
        public static string Settings_About_Title => Get("Settings_About_Title");
        public static string Settings_About_Team => Get("Settings_About_Team");
        public static string Settings_About_Account => Get("Settings_About_Account");
        public static string Settings_About_CheckAuto => Get("Settings_About_CheckAuto");
        public static string Settings_About_CheckNow => Get("Settings_About_CheckNow");
        public static string Settings_About_ManagedUpdates => Get("Settings_About_ManagedUpdates");
        public static string Settings_About_Windows => Get("Settings_About_Windows");
        public static string Settings_About_Device => Get("Settings_About_Device");
        public static string Settings_About_DeviceName => Get("Settings_About_DeviceName");
        public static string Settings_About_Appearance => Get("Settings_About_Appearance");
        public static string Settings_About_Region => Get("Settings_About_Region");
        public static string Settings_About_Environment => Get("Settings_About_Environment");
        public static string Settings_Help_Prefix => Get("Settings_Help_Prefix");
        public static string Settings_Developer_Title => Get("Settings_Developer_Title");
        public static string Settings_Developer_Open => Get("Settings_Developer_Open");
        public static string Settings_Diagnostics_Title => Get("Settings_Diagnostics_Title");
        public static string Settings_Diagnostics_SendLogs => Get("Settings_Diagnostics_SendLogs");
        public static string Settings_Diagnostics_Send => Get("Settings_Diagnostics_Send");
        public static string Settings_Diagnostics_Help => Get("Settings_Diagnostics_Help");
        public static string Settings_Diagnostics_Cooldown => Get("Settings_Diagnostics_Cooldown");
        public static string Settings_Diagnostics_Sent => Get("Settings_Diagnostics_Sent");
        public static string Settings_Diagnostics_Failed => Get("Settings_Diagnostics_Failed");
        public static string Settings_SignOut => Get("Settings_SignOut");
        public static string Settings_SignOut_ConfirmTitle => Get("Settings_SignOut_ConfirmTitle");
        public static string Settings_SignOut_ConfirmMessage => Get("Settings_SignOut_ConfirmMessage");
        public static string Settings_NoTeam => Get("Settings_NoTeam");
        public static string Settings_UnknownTeam => Get("Settings_UnknownTeam");
        public static string Settings_Loading => Get("Settings_Loading");
        public static string Settings_PinChecking => Get("Settings_PinChecking");
        public static string Settings_UpdateCheck_Title => Get("Settings_UpdateCheck_Title");
        public static string Settings_UpdateCheck_Failed => Get("Settings_UpdateCheck_Failed");
        public static string Settings_ProfileLoadFailed => Get("Settings_ProfileLoadFailed");
        public static string Settings_TeamSwitchRefreshFailed => Get("Settings_TeamSwitchRefreshFailed");
        public static string Settings_Dev_Title => Get("Settings_Dev_Title");
        /// <summary>
        /// GetString tries the requested culture and then its parents. For a UI culture of pt-BR,
        /// it looks in pt-BR resources, then pt, then the neutral resources in the main assembly,
        /// and returns null only when none of them has the key. A Login_ key missing from one
        /// language's satellite file therefore shows the neutral text, not the key name.
        /// </summary>
        public static string Login_SignIn => Get("Login_SignIn");
        public static string Login_Loading => Get("Login_Loading");
        public static string Login_Hello => Get("Login_Hello");
        public static string Login_DifferentAccount => Get("Login_DifferentAccount");
        public static string Login_SelectRegion => Get("Login_SelectRegion");
        public static string Login_RegionHelp => Get("Login_RegionHelp");
        public static string Login_Global => Get("Login_Global");
        public static string Login_MostAccounts => Get("Login_MostAccounts");
        public static string Login_Europe => Get("Login_Europe");
        public static string Login_EuAccounts => Get("Login_EuAccounts");
        public static string Login_EnterEmail => Get("Login_EnterEmail");
        public static string Login_RegionLabel => Get("Login_RegionLabel");
        public static string Login_EmailPlaceholder => Get("Login_EmailPlaceholder");
        public static string Login_EnterPassword => Get("Login_EnterPassword");
        public static string Login_PasswordPlaceholder => Get("Login_PasswordPlaceholder");
        public static string Login_RememberHello => Get("Login_RememberHello");
        public static string Login_ForgotPassword => Get("Login_ForgotPassword");
        public static string Login_SsoTitle => Get("Login_SsoTitle");
        public static string Login_SigningInAs => Get("Login_SigningInAs");
        public static string Login_SsoHelp => Get("Login_SsoHelp");
        public static string Login_ContinueSso => Get("Login_ContinueSso");
        public static string Login_Help => Get("Login_Help");
        /// <summary>
        /// The reverse case also holds. A key present in a satellite file but absent from the
        /// neutral resources resolves only for cultures whose parent chain reaches that file. Under
        /// any other culture, the key name itself appears.
        /// </summary>
        public static string Content_Empty_Title => Get("Content_Empty_Title");
        public static string Content_Empty_Message => Get("Content_Empty_Message");
        public static string Content_Loading => Get("Content_Loading");
        public static string Content_CatalogError_Title => Get("Content_CatalogError_Title");
        public static string Content_DeepLink_OpenTitle => Get("Content_DeepLink_OpenTitle");
        public static string Content_DeepLink_MissingFile => Get("Content_DeepLink_MissingFile");
        public static string Contacts_Empty_Title => Get("Contacts_Empty_Title");
        public static string Contacts_Empty_Message => Get("Contacts_Empty_Message");
        public static string Contacts_Download => Get("Contacts_Download");
        public static string Contacts_Downloading => Get("Contacts_Downloading");
        public static string Contacts_Updating => Get("Contacts_Updating");
        public static string Contacts_UpdatingDetail => Get("Contacts_UpdatingDetail");
        public static string Contacts_NoMatches => Get("Contacts_NoMatches");
        public static string Contacts_NoMatchesHint => Get("Contacts_NoMatchesHint");
        public static string Contacts_Select_Title => Get("Contacts_Select_Title");
        public static string Contacts_Select_Message => Get("Contacts_Select_Message");
        public static string Contacts_SelectMode_Title => Get("Contacts_SelectMode_Title");
        public static string Contacts_SelectMode_Message => Get("Contacts_SelectMode_Message");
        public static string EmailLists_Select_Title => Get("EmailLists_Select_Title");
        public static string EmailLists_Select_Message => Get("EmailLists_Select_Message");
        public static string EmailLists_NoContacts => Get("EmailLists_NoContacts");
        public static string Campaigns_Select_Title => Get("Campaigns_Select_Title");
        public static string Campaigns_Select_Message => Get("Campaigns_Select_Message");
        public static string Campaigns_NoEmails => Get("Campaigns_NoEmails");
        public static string SentEmails_Select_Title => Get("SentEmails_Select_Title");
        public static string SentEmails_Select_Message => Get("SentEmails_Select_Message");
        public static string SentEmails_NoDelivery => Get("SentEmails_NoDelivery");
        public static string Messaging_Empty_Title => Get("Messaging_Empty_Title");
        public static string Messaging_Empty_Message => Get("Messaging_Empty_Message");
        public static string Messaging_Select_Title => Get("Messaging_Select_Title");
        public static string Messaging_Select_Message => Get("Messaging_Select_Message");
        public static string Messaging_NoMessages => Get("Messaging_NoMessages");
        public static string Messaging_NoOptIn => Get("Messaging_NoOptIn");
        public static string Search_Searching => Get("Search_Searching");
        public static string Search_NoResults => Get("Search_NoResults");
        /// <summary>
        /// Prefix and suffix are separate lookups that nothing here joins. A caller placing text
        /// between them gets each part in the current UI culture, and if either key is absent, only
        /// that part falls back to its key name.
        /// </summary>
        public static string Search_NoResultsPrefix => Get("Search_NoResultsPrefix");
        public static string Search_NoResultsSuffix => Get("Search_NoResultsSuffix");
        public static string Events_Select_Title => Get("Events_Select_Title");
        public static string Events_Select_Message => Get("Events_Select_Message");
        public static string Scanner_Select_Title => Get("Scanner_Select_Title");
        public static string Scanner_Select_Message => Get("Scanner_Select_Message");
        public static string Dialog_DeleteAttendee_Title => Get("Dialog_DeleteAttendee_Title");
        public static string Dialog_DeleteAttendee_Message => Get("Dialog_DeleteAttendee_Message");
        public static string Haystack_Title => Get("Haystack_Title");
        public static string Haystack_AskAQuestion => Get("Haystack_AskAQuestion");
        public static string Haystack_Placeholder => Get("Haystack_Placeholder");
        public static string Haystack_QuestionInput => Get("Haystack_QuestionInput");
        public static string Haystack_Clear => Get("Haystack_Clear");
        public static string Haystack_Submit => Get("Haystack_Submit");
        public static string Haystack_Searching => Get("Haystack_Searching");
        public static string Haystack_EmptyTitle => Get("Haystack_EmptyTitle");
        public static string Haystack_EmptySubtitle => Get("Haystack_EmptySubtitle");
        public static string Haystack_Recent => Get("Haystack_Recent");
        public static string Haystack_Help => Get("Haystack_Help");
        public static string Haystack_RecentQuestions => Get("Haystack_RecentQuestions");
        public static string Haystack_Mine => Get("Haystack_Mine");
        public static string Haystack_Team => Get("Haystack_Team");
        public static string Haystack_SearchRecent => Get("Haystack_SearchRecent");
        public static string Haystack_NoRecent => Get("Haystack_NoRecent");
        public static string Haystack_GenericMiss => Get("Haystack_GenericMiss");
        public static string Haystack_Try => Get("Haystack_Try");
        public static string Haystack_TipReword => Get("Haystack_TipReword");
        public static string Haystack_TipAiEnabled => Get("Haystack_TipAiEnabled");
        public static string Haystack_TipAdmin => Get("Haystack_TipAdmin");
        public static string Haystack_AiEnabledTitle => Get("Haystack_AiEnabledTitle");
        public static string Haystack_AiEnabledMessage => Get("Haystack_AiEnabledMessage");
        public static string Haystack_Sources => Get("Haystack_Sources");
        public static string Haystack_Open => Get("Haystack_Open");
        public static string Haystack_QuickShare => Get("Haystack_QuickShare");
        public static string Haystack_SendEmail => Get("Haystack_SendEmail");
        public static string Haystack_CreateQr => Get("Haystack_CreateQr");
        public static string Haystack_Copy => Get("Haystack_Copy");
        public static string Haystack_Copied => Get("Haystack_Copied");
        public static string Haystack_WasThisHelpful => Get("Haystack_WasThisHelpful");
        public static string Haystack_AnswerFound => Get("Haystack_AnswerFound");
        public static string Haystack_RelatedFiles => Get("Haystack_RelatedFiles");
        public static string Haystack_LimitedInformation => Get("Haystack_LimitedInformation");
        /// <summary>
        /// GetString returns string resources only. If an entry under one of these keys held a
        /// non-string object, GetString would throw InvalidOperationException instead of returning
        /// null, so the key fallback in Get would not apply.
        /// </summary>
        public static string Playlist_New => Get("Playlist_New");
        public static string Playlist_Rename => Get("Playlist_Rename");
        public static string Playlist_RenameTitle => Get("Playlist_RenameTitle");
        public static string Playlist_Copy => Get("Playlist_Copy");
        public static string Playlist_CopyTitle => Get("Playlist_CopyTitle");
        public static string Playlist_Add => Get("Playlist_Add");
        public static string Playlist_Reorder => Get("Playlist_Reorder");
        public static string Playlist_Remove => Get("Playlist_Remove");
        public static string Playlist_AddTo => Get("Playlist_AddTo");
        public static string Playlist_Name => Get("Playlist_Name");
        public static string Playlist_Create => Get("Playlist_Create");
        public static string Playlist_Save => Get("Playlist_Save");
        public static string Playlist_CreateCopy => Get("Playlist_CreateCopy");
        public static string Playlist_CopyHint => Get("Playlist_CopyHint");
        public static string Playlist_CopySuggested => Get("Playlist_CopySuggested");
        public static string Playlist_DeleteMessage => Get("Playlist_DeleteMessage");
        public static string Playlist_AlreadyIn => Get("Playlist_AlreadyIn");
        public static string Playlist_NotIn => Get("Playlist_NotIn");
        public static string Playlist_Gone => Get("Playlist_Gone");
        public static string Playlist_TeamNotEditable => Get("Playlist_TeamNotEditable");
        public static string Playlist_EnterName => Get("Playlist_EnterName");
        public static string Playlist_CouldNotSave => Get("Playlist_CouldNotSave");
        public static string Playlist_CouldNotDelete => Get("Playlist_CouldNotDelete");
        public static string Playlist_CouldNotAdd => Get("Playlist_CouldNotAdd");
        public static string Playlist_CouldNotRemove => Get("Playlist_CouldNotRemove");
        public static string Playlist_CouldNotReorder => Get("Playlist_CouldNotReorder");
        public static string Playlist_CouldNotUpdate => Get("Playlist_CouldNotUpdate");
        public static string Playlist_CouldNotLoad => Get("Playlist_CouldNotLoad");
        public static string Playlist_NotOnDevice => Get("Playlist_NotOnDevice");
        public static string Playlist_NoPlaylists => Get("Playlist_NoPlaylists");
        public static string Playlist_NoPresentations => Get("Playlist_NoPresentations");
        public static string Playlist_SearchName => Get("Playlist_SearchName");
        public static string Playlist_InPlaylist => Get("Playlist_InPlaylist");
        public static string Playlist_NotInPlaylistValue => Get("Playlist_NotInPlaylistValue");
        /// <summary>
        /// This key is resolved like every other, and the parent-culture chain alone decides which
        /// culture's file supplies its text.
        /// </summary>
        public static string Test_Fallback_ParentOnly => Get("Test_Fallback_ParentOnly");

        /// <summary>
        /// The culture argument is optional. Passing one reads another language without changing
        /// thread state, e.g. Get("Common_OK", new CultureInfo("de")) while the UI runs in English,
        /// and passing CultureInfo.InvariantCulture reads the neutral resources directly. A null
        /// culture means CurrentUICulture at call time. When no file in the chain has the key, ??
        /// substitutes name, so Get("No_Such_Key") returns "No_Such_Key". A null name is not caught
        /// here; GetString throws ArgumentNullException for it.
        /// </summary>
        public static string Get(string name, CultureInfo culture = null)
            => ResourceManager.GetString(name, culture ?? CultureInfo.CurrentUICulture) ?? name;

        /// <summary>
        /// Looks up the text through Get, then fills {0}, {1} and so on from args, with
        /// CurrentUICulture as the format provider. Numbers and dates therefore follow the display
        /// language rather than CurrentCulture: under de-DE, stored text "{0:N1} MB" with 1234.5
        /// gives "1.234,5 MB". For a missing key, Get returns the key, which holds no braces, so
        /// the args are ignored and the key comes back. string.Format throws FormatException for an
        /// index beyond the args, e.g. "{1}" with one argument, and for unbalanced braces in
        /// translated text.
        /// </summary>
        public static string Format(string name, params object[] args)
            => string.Format(CultureInfo.CurrentUICulture, Get(name), args);

        /// <summary>
        /// This is the only static field, so its position after the properties does not affect when
        /// it is initialised. The properties are computed on every read, and none of them runs
        /// before this field is set. The base name must equal the root namespace plus the folder
        /// and file name of Strings.resx, here "ZaltaNix.Localization.Strings". If the file or
        /// namespace is renamed without updating this string, the neutral resources are not found.
        /// Lookups then throw MissingManifestResourceException instead of falling back to the key.
        /// Satellite assemblies for each language are resolved relative to the assembly that
        /// defines this type.
        /// </summary>
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("ZaltaNix.Localization.Strings", typeof(Strings).Assembly);
    }
}
