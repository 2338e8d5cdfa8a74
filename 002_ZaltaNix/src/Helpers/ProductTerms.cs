/*
 * Central UI strings for the congress and Contact Scanner screens. Most are compile-time
 * constants, which C# copies into every referencing assembly at build time. The properties at the
 * end are evaluated on each access, and most of them forward to the Strings class.
 */
namespace ZaltaNix.Helpers;

using ZaltaNix.Localization;

/// <summary>
/// UI wording for features users know as <em>congresses</em>.
/// Use <see cref="Congresses"/>, <see cref="SelectCongressTitle"/>, etc. in XAML / bindings.
/// </summary>
public static class ProductTerms
{
    /// <summary>
    /// These are the singular and plural labels. The empty-state, search and error strings below
    /// are separate constants even where their text is identical, such as the search placeholder
    /// and the search name.
    /// </summary>
    public const string Congress = "Congress";
    public const string Congresses = "Congresses";

    public const string SearchCongressesPlaceholder = "Search congresses";
    public const string SearchCongressesName = "Search congresses";
    public const string FilterCongressesName = "Filter congresses";
    public const string RefreshCongressesName = "Refresh congresses";
    public const string LoadingCongresses = "Loading congresses…";
    public const string NoCongresses = "No Congresses Yet";
    public const string NoCongressesBody =
        "It looks like your team hasn't shared any congresses with you yet. Once they have, you'll be able to access them here!";
    public const string NoMatchingCongresses = "No matching congresses";
    public const string NoMatchingCongressesBody = "Try a different search or filter.";
    public const string FailedToLoadCongresses = "Failed to load congresses.";
    public const string ShowTestCongresses = "Show Test Congresses";
    public const string TestCongressBanner = "Test Congress — data will not appear in production reports.";

    /// <summary>
    /// Messages for a congress that lacks a registration form, badge provider or qualification
    /// form. The badge message points the user to Capture or Choose photo instead.
    /// </summary>
    public const string NoRegistrationForm =
        "No registration form for this congress.";
    public const string NoBadgeProvider =
        "This congress has no badge provider. Use Capture or Choose photo to identify the attendee.";
    public const string NoQualificationForm = "This congress has no qualification form.";
    public const string CongressFormResponsesEmpty = "Responses will appear here once attendees have filled out the congress form.";

    /// <summary>
    /// Contact Scanner strings. As in the congress set, the search placeholder and search name
    /// constants carry identical text.
    /// </summary>
    public const string SearchContactScannerPlaceholder = "Search Contact Scanner history";
    public const string SearchContactScannerName = "Search Contact Scanner history";
    public const string RefreshContactScannerName = "Refresh Contact Scanner history";
    public const string ScanLanguageName = "Scan Language";
    public const string ScanContactName = "Scan";
    public const string NoContactScansYet = "No Contact Scans Yet";
    public const string ContactScannerGuidance =
        "Take a photo of a business card, name badge, or any text with someone's name or contact details—printed or handwritten, even a name on a napkin. We read it to identify them, not faces.";
    public const string ScanNotFound = "Scan not found";
    public const string ScanNotFoundMessage = "This Contact Scanner result is no longer available.";
    public const string UnidentifiedScan = "Unidentified";
    public const string NoMatchingScans = "No Results";
    public const string NoMatchingScansBody = "No Contact Scanner results match your search.";
    public const string LoadingScans = "Loading scanned contacts…";

    /// <summary>
    /// These read Strings on every access rather than being fixed at compile time, so they follow
    /// whatever Strings returns at run time.
    /// </summary>
    public static string SelectCongressTitle => Strings.Events_Select_Title;
    public static string SelectCongressMessage => Strings.Events_Select_Message;
    /// <summary>
    /// Unlike its neighbours, this property returns a fixed literal rather than a Strings member,
    /// though it is still a property and not a constant.
    /// </summary>
    public static string ContactScannerCongressHint =>
        "At a congress? Use Congresses → Scan Attendee instead so this links to your event.";
    public static string SelectScanTitle => Strings.Scanner_Select_Title;
    public static string SelectScanMessage => Strings.Scanner_Select_Message;
    public static string SyncSettingsFooter => Strings.Settings_Sync_Footer;
}
