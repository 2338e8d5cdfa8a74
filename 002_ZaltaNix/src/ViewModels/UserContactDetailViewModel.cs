/*
 * Backs a contact detail screen: it loads one contact by id, turns its fields into labelled
 * display sections, and separately loads that contact's email-list memberships and a paged history
 * of sent emails. InitializeAsync or ReloadAsync must run first, and they fetch team capabilities
 * before the contact because ApplyEntity reads them to choose which fields appear. The loaded
 * entity in _entity gates everything else: the loaders, the connectivity handler and BuildVCard
 * return early without it, and ShowEmptyState clears it along with all visible state. Sent-email
 * pages share one CursorPageState, whose generation lets a late response be discarded after a
 * reset.
 */
using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public sealed partial class UserContactDetailViewModel : BaseViewModel, IDisposable
{
    /// <summary>
    /// Only the connectivity service is subscribed to, in the constructor, and Dispose removes that
    /// subscription.
    /// </summary>
    private readonly UserContactDataService _contactDataService;
    private readonly ISettingsService _settings;
    private readonly IConnectivityService _connectivity;
    private readonly ITeamCapabilitiesService _teamCapabilities;
    private readonly EmailListDataService _emailListDataService;
    private readonly SentEmailsService _sentEmailsService;
    private readonly ILogger<UserContactDetailViewModel> _logger;
    /// <summary>
    /// Set once by Dispose. OnConnectivityChanged checks it, so a disposed instance ignores any
    /// further events.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Holds the contact from the last successful load, or null when nothing is shown. The loaders,
    /// the connectivity handler and BuildVCard all treat null as no contact and return early.
    /// </summary>
    private UserContactEntity? _entity;
    /// <summary>
    /// Starts at TeamCapabilities.Defaults and is replaced at the start of each ReloadAsync.
    /// ApplyEntity then reads its flags to include or leave out company, role, address, lead source
    /// and medical fields.
    /// </summary>
    private TeamCapabilities _caps = TeamCapabilities.Defaults;

    public UserContactEntity? Entity => _entity;

    /// <summary>
    /// The toolkit generates public notifying properties from these fields, such as ContactId from
    /// _contactId. The code below sets those generated properties so that bindings see each change.
    /// </summary>
    [ObservableProperty] private int? _contactId;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _hasContact;
    /// <summary>
    /// True before any load, so a freshly created screen shows its empty state rather than a blank
    /// one.
    /// </summary>
    [ObservableProperty] private bool _showEmpty = true;
    [ObservableProperty] private string _detailTitle = string.Empty;
    [ObservableProperty] private string _fullName = string.Empty;
    [ObservableProperty]
    private bool _inCrm;
    /// <summary>
    /// Email deliverability warning — shown when EmailDeliverabilityStatus
    /// is anything other than a known-good status.
    /// </summary>
    [ObservableProperty] private string? _deliverabilityWarningTitle;
    [ObservableProperty] private string? _deliverabilityWarningBody;
    [ObservableProperty] private bool _showDeliverabilityWarning;
    /// <summary>
    /// This and the other collection properties are replaced with new instances instead of being
    /// cleared, so each change raises one property notification for the whole list.
    /// </summary>
    [ObservableProperty] private ObservableCollection<ContactDetailSection> _sections = new();
    [ObservableProperty] private ContactDetailSection? _metadataSection;
    [ObservableProperty] private bool _showSendEmail;
    [ObservableProperty] private bool _sendEmailEnabled;
    [ObservableProperty] private bool _showQr;
    [ObservableProperty] private bool _canEdit;
    /// <summary>Team has email list access; contact detail shows membership panel.</summary>
    [ObservableProperty] private bool _showEmailListsSection;
    [ObservableProperty] private bool _emailListsLoading;
    [ObservableProperty] private bool _showEmailListsEmpty;
    [ObservableProperty] private bool _showEmailListsOfflineFooter;
    [ObservableProperty] private bool _canAddToEmailList;
    [ObservableProperty] private bool _canRemoveFromEmailList;
    [ObservableProperty] private string? _emailListIneligibleReason;
    [ObservableProperty] private ObservableCollection<UserContactEmailListMembershipEntity> _emailListMemberships = new();

    /// <summary>Sent emails for this contact.</summary>
    [ObservableProperty] private bool _showSentEmailsSection;
    [ObservableProperty] private bool _sentEmailsLoading;
    [ObservableProperty] private bool _sentEmailsLoadingMore;
    [ObservableProperty] private bool _showSentEmailsEmpty;
    [ObservableProperty] private bool _showSentEmailsOffline;
    [ObservableProperty] private bool _canLoadMoreSentEmails;
    [ObservableProperty] private ObservableCollection<Models.SentEmails.SentEmailMessageResponse> _sentEmails = new();
    /// <summary>Cursor state for keyset pagination — 25 emails per page.</summary>
    private readonly CursorPageState _sentEmailsPage = new();
    /// <summary>
    /// Sender id used for the first page. LoadMoreSentEmailsAsync reuses it, so every appended page
    /// is fetched with the same filter.
    /// </summary>
    private int? _sentEmailsSenderId;

    public UserContactDetailViewModel(
        UserContactDataService contactDataService,
        ISettingsService settings,
        IConnectivityService connectivity,
        ITeamCapabilitiesService teamCapabilities,
        EmailListDataService emailListDataService,
        SentEmailsService sentEmailsService,
        ILogger<UserContactDetailViewModel> logger)
    {
        _contactDataService = contactDataService;
        _settings = settings;
        _connectivity = connectivity;
        _teamCapabilities = teamCapabilities;
        _emailListDataService = emailListDataService;
        _sentEmailsService = sentEmailsService;
        _logger = logger;
        Title = "Contact";

        // The subscription lasts until Dispose. Without Dispose, the connectivity service keeps a
        // reference to this instance through the handler.
        _connectivity.ConnectivityChanged += OnConnectivityChanged;
    }

    /// <summary>
    /// Re-runs both secondary loaders on any connectivity change, whether the device went online or
    /// offline. Each loader reads IsConnected itself, so the event's flag is not used. The calls
    /// are not awaited. Contact fields and CanEdit are not rebuilt here.
    /// </summary>
    private void OnConnectivityChanged(object? sender, bool online)
    {
        if (_disposed || _entity is null || !ContactId.HasValue)
        {
            return;
        }

        _ = LoadEmailListMembershipsAsync();
        _ = LoadSentEmailsAsync();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _connectivity.ConnectivityChanged -= OnConnectivityChanged;
    }

    /// <summary>
    /// Entry point for the screen. A null id shows the empty state without any fetch; any other id
    /// runs the full load.
    /// </summary>
    public async Task InitializeAsync(int? contactId)
    {
        ContactId = contactId;
        if (contactId is null)
        {
            ShowEmptyState();
            return;
        }

        await ReloadAsync();
    }

    /// <summary>
    /// Exposed as ReloadCommand. Loads capabilities, then the contact, then memberships and sent
    /// emails in sequence. A missing contact, or an exception that reaches the outer catch, resets
    /// the screen to the empty state. The two secondary loaders catch their own fetch errors, so
    /// those errors leave the contact visible.
    /// </summary>
    [RelayCommand]
    public async Task ReloadAsync()
    {
        if (ContactId is null)
        {
            ShowEmptyState();
            return;
        }

        // HasContact and ShowEmpty are both false while loading, so neither the detail view nor
        // the empty view shows.
        IsLoading = true;
        HasContact = false;
        ShowEmpty = false;
        try
        {
            // Capabilities must be in place before ApplyEntity, which reads _caps to choose
            // fields.
            _caps = await _teamCapabilities.GetAsync();
            _entity = await _contactDataService.GetContactByIdAsync(ContactId.Value);
            if (_entity is null)
            {
                ShowEmptyState();
                return;
            }

            ApplyEntity(_entity);
            HasContact = true;
            ShowEmpty = false;

            // Memberships are awaited before sent emails, so the two fetches never overlap during
            // a reload.
            await LoadEmailListMembershipsAsync();
            await LoadSentEmailsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load contact {ContactId}", ContactId);
            ShowEmptyState();
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Returns every visible piece of state to its cleared form and drops _entity. The BeginReset
    /// call also starts a new page generation, so a sent-email fetch still in flight for the old
    /// contact fails its ShouldDrop check and does not repaint.
    /// </summary>
    private void ShowEmptyState()
    {
        _entity = null;
        IsLoading = false;
        HasContact = false;
        ShowEmpty = true;
        ShowSendEmail = false;
        ShowQr = false;
        CanEdit = false;
        Sections = new ObservableCollection<ContactDetailSection>();
        MetadataSection = null;
        ShowDeliverabilityWarning = false;
        ShowEmailListsSection = false;
        EmailListMemberships = new ObservableCollection<UserContactEmailListMembershipEntity>();
        ShowEmailListsEmpty = false;
        CanAddToEmailList = false;
        CanRemoveFromEmailList = false;
        EmailListIneligibleReason = null;

        ShowSentEmailsSection = false;
        SentEmails = new ObservableCollection<Models.SentEmails.SentEmailMessageResponse>();
        ShowSentEmailsEmpty = false;
        ShowSentEmailsOffline = false;
        CanLoadMoreSentEmails = false;
        SentEmailsLoadingMore = false;
        _sentEmailsPage.BeginReset();
        _sentEmailsSenderId = null;
    }

    /// <summary>
    /// Loads email history for the contact.
    /// Up to 25 per request with keyset paging.
    /// </summary>
    public async Task LoadSentEmailsAsync()
    {
        // The section is hidden when there is no contact. It is also hidden when the settings deny
        // sending email, and in that case nothing else changes.
        if (_entity is null || !ContactId.HasValue)
        {
            ShowSentEmailsSection = false;
            return;
        }

        ShowSentEmailsSection = ShellNavigationAccess.CanSendEmail(_settings);
        if (!ShowSentEmailsSection)
        {
            return;
        }

        // When offline, the list is cleared and both the offline and empty flags are set, so an
        // earlier history is not left on screen.
        if (!_connectivity.IsConnected)
        {
            ShowSentEmailsOffline = true;
            ShowSentEmailsEmpty = true;
            SentEmails = new ObservableCollection<Models.SentEmails.SentEmailMessageResponse>();
            CanLoadMoreSentEmails = false;
            _sentEmailsPage.BeginReset();
            SentEmailsLoading = false;
            return;
        }
        ShowSentEmailsOffline = false;

        // Without a sender id no search is made, and the section stays visible but shows as empty.
        if (!_sentEmailsService.TryGetSenderId(out var senderId))
        {
            ShowSentEmailsEmpty = true;
            CanLoadMoreSentEmails = false;
            _sentEmailsPage.BeginReset();
            return;
        }

        _sentEmailsSenderId = senderId;

        SentEmailsLoading = true;
        ShowSentEmailsEmpty = false;
        CanLoadMoreSentEmails = false;
        // Each first-page load takes a fresh generation, so only the most recent call applies its
        // result and earlier calls still in flight drop theirs.
        var generation = _sentEmailsPage.BeginReset();
        try
        {
            var filters = Models.SentEmails.SentEmailFilters.ForContact(ContactId.Value, senderId);
            // The first page uses a null cursor and asks for 25 rows.
            var page = await _sentEmailsService.SearchAsync(filters, null, 25);
            // Tab switch or a reload won the race while this page was in flight —
            // the page belongs to a dead context; repainting would resurrect it.
            if (_sentEmailsPage.ShouldDrop(generation))
            {
                return;
            }
            // The first page replaces the list outright rather than appending to it.
            SentEmails = new ObservableCollection<Models.SentEmails.SentEmailMessageResponse>(page.Data);
            _sentEmailsPage.ApplyPage(page.NextCursor);
            // More pages are offered only if the cursor state reports more and the device is still
            // online when the page arrives.
            CanLoadMoreSentEmails = _sentEmailsPage.HasMore && _connectivity.IsConnected;
            // ShowSentEmailsOffline was set to false above, so on this path the flag is true only
            // for an empty result.
            ShowSentEmailsEmpty = SentEmails.Count == 0 && !ShowSentEmailsOffline;
        }
        catch (Exception ex)
        {
            if (_sentEmailsPage.ShouldDrop(generation))
            {
                return;
            }
            _logger.LogWarning(ex, "Failed to load sent emails for contact {Id}", ContactId);
            // On failure the current list is kept. It shows as empty only if it has no rows, and
            // paging is turned off until the next load.
            ShowSentEmailsEmpty = SentEmails.Count == 0;
            CanLoadMoreSentEmails = false;
            _sentEmailsPage.EndAppend();
        }
        finally
        {
            SentEmailsLoading = false;
        }
    }

    /// <summary>
    /// Exposed as LoadMoreSentEmailsCommand. Appends the next page using the stored cursor and
    /// sender id.
    /// </summary>
    [RelayCommand]
    private async Task LoadMoreSentEmailsAsync()
    {
        // Every condition must hold. TryBeginAppend comes last in the chain, so with
        // short-circuiting it is called only after all the other checks have passed.
        if (!CanLoadMoreSentEmails || SentEmailsLoading
            || !ContactId.HasValue
            || _sentEmailsSenderId is null
            || !_connectivity.IsConnected
            || !_sentEmailsPage.TryBeginAppend())
        {
            return;
        }
        SentEmailsLoadingMore = true;
        // The current generation is read without a reset. A reload or an empty-state reset during
        // the fetch therefore makes ShouldDrop discard this page.
        var generation = _sentEmailsPage.Generation;
        try
        {
            var filters = Models.SentEmails.SentEmailFilters.ForContact(ContactId.Value, _sentEmailsSenderId.Value);
            var page = await _sentEmailsService.SearchAsync(filters, _sentEmailsPage.NextCursor, 25);
            if (_sentEmailsPage.ShouldDrop(generation))
            {
                return;
            }
            // Dedup across appended pages: the keyset cursor is strictly older,
            // but guard against any server re-emitting a boundary row.
            var seen = new HashSet<int>(SentEmails.Count);
            foreach (var existing in SentEmails)
            {
                seen.Add(existing.Id);
            }
            foreach (var row in page.Data)
            {
                if (seen.Add(row.Id))
                {
                    SentEmails.Add(row);
                }
            }
            _sentEmailsPage.ApplyPage(page.NextCursor);
            // Unlike the first page, this does not check connectivity again; the guard above
            // checked it before the fetch.
            CanLoadMoreSentEmails = _sentEmailsPage.HasMore;
        }
        catch (Exception ex)
        {
            if (_sentEmailsPage.ShouldDrop(generation))
            {
                return;
            }
            _logger.LogWarning(ex, "Failed to load more sent emails for contact {Id}", ContactId);
            // The rows already shown stay, and CanLoadMoreSentEmails is left unchanged, so the
            // command's guard decides whether another attempt can start.
            _sentEmailsPage.EndAppend();
        }
        finally
        {
            SentEmailsLoadingMore = false;
        }
    }

    public async Task LoadEmailListMembershipsAsync()
    {
        // EmailListsAccess.Resolve decides whether the panel exists at all, whether the device is
        // online, and whether changes are allowed. The panel can show while offline, with a footer
        // flag marking that state.
        if (_entity is null || !ContactId.HasValue)
        {
            ShowEmailListsSection = false;
            CanRemoveFromEmailList = false;
            return;
        }

        var access = EmailListsAccess.Resolve(_settings, _connectivity.IsConnected);
        ShowEmailListsSection = access.IsAvailable;
        if (!access.IsAvailable)
        {
            CanRemoveFromEmailList = false;
            return;
        }

        EmailListsLoading = true;
        try
        {
            // The returned rows replace the collection as a whole.
            var memberships = await _emailListDataService.RefreshMembershipsAsync(ContactId.Value);
            EmailListMemberships = new ObservableCollection<UserContactEmailListMembershipEntity>(memberships);
            ShowEmailListsEmpty = memberships.Count == 0;
            ShowEmailListsOfflineFooter = !access.IsOnline;

            // Eligibility gates only adding. The reason text is set when the contact is ineligible
            // and cleared otherwise.
            var eligible = UserContactListEligibility.IsEligible(_entity);
            EmailListIneligibleReason = eligible ? null : UserContactListEligibility.IneligibilityReason(_entity);
            CanAddToEmailList = access.CanMutate && eligible;
            // Removal is allowed for any membership row (ineligible contacts can still be removed).
            CanRemoveFromEmailList = access.CanMutate;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load email list memberships for contact {Id}", ContactId);
            // On failure the previous memberships and the add and remove flags stay as they were.
            // Only the empty flag is recomputed from what is still shown.
            ShowEmailListsEmpty = EmailListMemberships.Count == 0;
        }
        finally
        {
            EmailListsLoading = false;
        }
    }

    /// <summary>
    /// Removes one membership by list id and subscriber id, then reloads the panel so the removed
    /// row disappears. A null membership or a missing contact id does nothing. An exception from
    /// the removal reaches the caller and skips the reload.
    /// </summary>
    public async Task RemoveFromEmailListAsync(UserContactEmailListMembershipEntity membership)
    {
        if (!ContactId.HasValue || membership is null)
        {
            return;
        }

        await _emailListDataService.RemoveMembershipAsync(
            ContactId.Value,
            membership.EmailListId,
            membership.SubscriberId);
        await LoadEmailListMembershipsAsync();
    }

    /// <summary>
    /// Builds the screen's display state from one contact. Sections follow a fixed order: identity,
    /// contact, address, professional, medical, notes and CRM. Each section is added only when at
    /// least one of its rows has a non-blank value. Values pass through NullIfEmpty, so
    /// whitespace-only fields never produce a row.
    /// </summary>
    private void ApplyEntity(UserContactEntity c)
    {
        // Example: first name Ana and a null last name give "Ana " trimmed to "Ana". With both
        // names blank the result is empty, and the fallback takes the first non-null of Name and
        // Email, or the literal Contact.
        var name = $"{c.FirstName} {c.LastName}".Trim();
        if (string.IsNullOrEmpty(name))
        {
            name = c.Name ?? c.Email ?? "Contact";
        }

        DetailTitle = name;
        FullName = name;
        InCrm = c.InCrm;

        ApplyDeliverability(c.EmailDeliverabilityStatus);

        var sections = new List<ContactDetailSection>();

        // Identity section is unlabeled — title/value rows only, no section header.
        var identity = new List<ContactDetailFieldRow>();
        AddText(identity, "Name", name);
        AddText(identity, "Title", c.Title);
        // Company + contact_role follow team capabilities.
        if (_caps.UserContactCompanyNameEnabled)
            AddText(identity, "Company", c.CompanyName);
        AddText(identity, "Type", c.ContactType);
        if (_caps.UserContactRoleEnabled)
            AddText(identity, "Contact role", c.ContactRole);
        if (identity.Count > 0)
        {
            sections.Add(new ContactDetailSection { Header = "", Fields = identity });
        }

        var contact = new List<ContactDetailFieldRow>();
        AddLink(contact, "Email", c.Email, ContactDetailLinkKind.Email);
        AddLink(contact, "Mobile", c.MobilePhone, ContactDetailLinkKind.Mobile);
        AddLink(contact, "Phone", c.Phone, ContactDetailLinkKind.Phone);
        AddText(contact, "LinkedIn", c.LinkedinUrl);
        if (contact.Count > 0)
        {
            sections.Add(new ContactDetailSection { Header = "Contact", Fields = contact });
        }

        if (_caps.UserContactAddressEnabled)
        {
            // Address parts are joined into one unlabelled value, one line per part. Locality and
            // AdministrativeArea share a line: Austin and TX give "Austin, TX". Only one of them
            // gives that one alone, and neither gives an empty string that the Where filter then
            // drops.
            var addressLines = new[]
                {
                    c.Address1,
                    c.Address2,
                    string.Join(", ", new[] { c.Locality, c.AdministrativeArea }.Where(s => !string.IsNullOrEmpty(s))),
                    c.PostalCode,
                    c.Country,
                }
                .Where(s => !string.IsNullOrWhiteSpace(s));
            var formattedAddress = string.Join("\n", addressLines);
            // If every part is blank, the joined text is empty and no Address section is added.
            if (!string.IsNullOrWhiteSpace(formattedAddress))
            {
                sections.Add(new ContactDetailSection
                {
                    Header = "Address",
                    Fields = [new ContactDetailFieldRow { Label = "", Value = formattedAddress }],
                });
            }
        }

        var professional = new List<ContactDetailFieldRow>();
        AddText(professional, "Designation", c.Designation);
        AddText(professional, "Specialty", c.Specialty);
        AddText(professional, "Industry", c.Industry);
        AddText(professional, "Territory", c.Territory);
        if (_caps.UserContactLeadSourceEnabled)
            AddText(professional, "Lead Source", c.LeadSource);
        if (professional.Count > 0)
        {
            sections.Add(new ContactDetailSection { Header = "Professional", Fields = professional });
        }

        // Every medical row depends on a capability flag. The section therefore appears only when
        // at least one flag is on and that field has a value.
        var medical = new List<ContactDetailFieldRow>();
        if (_caps.UserContactMedicalFieldsEnabled)
            AddText(medical, "NPI", c.Npi);
        if (_caps.UserContactLevelEnabled)
            AddText(medical, "Level", c.Level);
        if (_caps.UserContactTierEnabled)
            AddText(medical, "Tier", c.Tier);
        if (_caps.UserContactSegmentEnabled)
            AddText(medical, "Segment", c.Segment);
        if (medical.Count > 0)
        {
            sections.Add(new ContactDetailSection { Header = "Medical", Fields = medical });
        }

        // The note is trimmed but kept as a single value, so any line breaks inside it survive.
        if (!string.IsNullOrWhiteSpace(c.Note))
        {
            sections.Add(new ContactDetailSection
            {
                Header = "Notes",
                Fields = [new ContactDetailFieldRow { Label = "", Value = c.Note.Trim() }],
            });
        }

        var crm = new List<ContactDetailFieldRow>();
        AddText(crm, "Provider", c.CrmProvider);
        AddText(crm, "Object Type", c.CrmObject);
        AddText(crm, "ID", c.CrmObjectId);
        if (crm.Count > 0)
        {
            sections.Add(new ContactDetailSection { Header = "CRM", Fields = crm });
        }

        Sections = new ObservableCollection<ContactDetailSection>(sections);

        // Details card (source + dates) is kept apart from the other sections.
        var metadata = new List<ContactDetailFieldRow>();
        AddText(metadata, "Source", c.Source);
        if (c.LastContactedAt is { } lastContacted)
        {
            metadata.Add(new ContactDetailFieldRow { Label = "Last Contacted", Value = lastContacted.ToString("MMM d, yyyy") });
        }

        if (c.CreatedAt is { } added)
        {
            metadata.Add(new ContactDetailFieldRow { Label = "Added", Value = added.ToString("MMM d, yyyy") });
        }

        if (c.UpdatedAt is { } updated)
        {
            metadata.Add(new ContactDetailFieldRow { Label = "Updated", Value = updated.ToString("MMM d, yyyy") });
        }

        // MetadataSection is null when the contact has no source and no dates.
        MetadataSection = metadata.Count > 0
            ? new ContactDetailSection { Header = "Details", Fields = metadata }
            : null;

        var email = NullIfEmpty(c.Email);
        // A bad deliverability status disables sending but doesn't hide
        // the compose affordance itself.
        var emailSendable = CanSendEmail(c.EmailDeliverabilityStatus);
        // This uses the same permission check as the sent-emails section, so a user who cannot
        // send sees neither.
        ShowSendEmail = ShellNavigationAccess.CanSendEmail(_settings) && email != null;
        SendEmailEnabled = ShowSendEmail && emailSendable;
        // The QR action needs at least one way to reach the contact: a non-blank email, phone or
        // mobile number.
        ShowQr = email != null
                 || !string.IsNullOrWhiteSpace(c.Phone)
                 || !string.IsNullOrWhiteSpace(c.MobilePhone);
        // This reflects connectivity only at the moment ApplyEntity runs.
        CanEdit = _connectivity.IsConnected;
    }

    /// <summary>
    /// Adds a labelled row with the trimmed value, or nothing when the value is null, empty or
    /// whitespace.
    /// </summary>
    private static void AddText(List<ContactDetailFieldRow> list, string label, string? value)
    {
        var trimmed = NullIfEmpty(value);
        if (trimmed is null)
        {
            return;
        }

        list.Add(new ContactDetailFieldRow { Label = label, Value = trimmed });
    }

    /// <summary>
    /// Works like AddText, but also tags the row with the given link kind. Here that kind is email,
    /// mobile or phone.
    /// </summary>
    private static void AddLink(
        List<ContactDetailFieldRow> list,
        string label,
        string? value,
        ContactDetailLinkKind kind)
    {
        var trimmed = NullIfEmpty(value);
        if (trimmed is null)
        {
            return;
        }

        list.Add(new ContactDetailFieldRow { Label = label, Value = trimmed, LinkKind = kind });
    }

    private void ApplyDeliverability(string? status)
    {
        // Warn for anything other than a known-good status.
        // Verified/valid/unknown contacts are left silent.
        if (string.IsNullOrWhiteSpace(status)
            || status.Equals("valid", StringComparison.OrdinalIgnoreCase)
            || status.Equals("verified", StringComparison.OrdinalIgnoreCase)
            || status.Equals("unknown", StringComparison.OrdinalIgnoreCase))
        {
            ShowDeliverabilityWarning = false;
            DeliverabilityWarningTitle = null;
            DeliverabilityWarningBody = null;
            return;
        }

        // Example: status hard_bounce becomes "hard bounce", then "Hard bounce", so the title
        // reads "Hard bounce email address". The status checks above ignore case, so VALID stays
        // silent too.
        var label = status.Replace('_', ' ');
        if (label.Length > 0)
        {
            label = char.ToUpperInvariant(label[0]) + label[1..];
        }

        ShowDeliverabilityWarning = true;
        DeliverabilityWarningTitle = $"{label} email address";
        DeliverabilityWarningBody =
            "This address appears undeliverable and will bounce if sent. "
            + "Check for typos, verify the domain, or use an alternative "
            + "email for this contact.";
    }

    /// <summary>
    /// Whether an email may be sent to a contact with the given deliverability status.
    /// </summary>
    public static bool CanSendEmail(string? status) => EmailDeliverabilityStatus.CanSendEmail(status);

    /// <summary>
    /// Builds vCard 3.0 text for the loaded contact, or an empty string when none is loaded. FN and
    /// N are always written. The email, phone, title and organisation lines appear only when those
    /// values are non-empty.
    /// </summary>
    public string BuildVCard()
    {
        var e = _entity;
        if (e is null)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        sb.AppendLine("BEGIN:VCARD");
        sb.AppendLine("VERSION:3.0");
        // Example: first name Ana and last name Ruiz give FN:Ana Ruiz. With no last name, the
        // trailing space is trimmed, leaving FN:Ana.
        sb.AppendLine($"FN:{e.FirstName} {e.LastName}".Trim());
        // N lists the family name, then the given name, followed by three empty components for
        // additional names, prefixes and suffixes.
        sb.AppendLine($"N:{e.LastName};{e.FirstName};;;");
        if (!string.IsNullOrEmpty(e.Email))
        {
            sb.AppendLine($"EMAIL:{e.Email}");
        }

        if (!string.IsNullOrEmpty(e.Phone))
        {
            // Phone is written as a WORK telephone and MobilePhone as CELL.
            sb.AppendLine($"TEL;TYPE=WORK:{e.Phone}");
        }

        if (!string.IsNullOrEmpty(e.MobilePhone))
        {
            sb.AppendLine($"TEL;TYPE=CELL:{e.MobilePhone}");
        }

        if (!string.IsNullOrEmpty(e.Title))
        {
            sb.AppendLine($"TITLE:{e.Title}");
        }

        if (!string.IsNullOrEmpty(e.CompanyName))
        {
            sb.AppendLine($"ORG:{e.CompanyName}");
        }

        sb.AppendLine("END:VCARD");
        // TrimEnd strips the newline that AppendLine added after END:VCARD.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Example: " Sales " becomes "Sales", while "   " and null both become null.
    /// </summary>
    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
