namespace ZaltaNix.Helpers;

/// <summary>String constants for the <c>screen_entered_name</c> tag attached to
/// the per-screen logs emitted by <see cref="Services.NavigationLogger"/>. English
/// literal, not localized; the human-readable title comes from
/// <see cref="Services.IViewTitleRegistry"/> for the <c>screen_entered_title</c> key.</summary>
public static class ScreenNames
{
    /// <summary>
    /// These values are sent as screen_entered_name in logs, so renaming one splits that screen's
    /// log history. Keep them as lowercase English snake_case and never localize them.
    /// </summary>
    public const string Unknown = "unknown";
    public const string ContentHome = "content_home";
    public const string PresentationViewer = "presentation_viewer";
    public const string Search = "search";
    public const string Congresses = "congresses";
    public const string Email = "email";
    public const string Contacts = "contacts";
    public const string Messaging = "messaging";
    public const string Dashboard = "dashboard";
    public const string Metabase = "metabase";
    public const string Settings = "settings";
    public const string Haystack = "haystack";
    public const string Login = "login";
    public const string ContactScanner = "contact_scanner";
    public const string EmailLists = "email_lists";
    public const string EmailListDetail = "email_list_detail";
    public const string EmailListMembers = "email_list_members";
}
