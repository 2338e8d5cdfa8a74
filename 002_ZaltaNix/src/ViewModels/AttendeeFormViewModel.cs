/*
 * The view model backs a form that creates or edits an event attendee, shown as a lead. Initialize
 * fills the bindable fields from an existing attendee, and PrefillFromScannedContact fills them
 * from a scanned contact's JSON response, falling back to the entity's own columns. SaveAsync
 * first checks that the form is valid. It then stores the CRM preferences, re-resolves a linked
 * scan with the edited fields, builds a trimmed request and creates or updates the attendee
 * through EventDataService. _originalAttendee is the shared state that chooses between create and
 * update, and AdoptSaved sets it so that a second save updates the same row. Initialize supplies
 * the event that the create path uses, so it has to run before SaveAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using ZaltaNix.Models.Requests;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.ViewModels;

public sealed partial class AttendeeFormViewModel : BaseViewModel
{
    /// <summary>
    /// Preference keys that remember the last CRM choices between forms. Initialize reads them, and
    /// SaveAsync writes them only when the CRM section is visible.
    /// </summary>
    private const string PrefSendToCrm = "pref_attendee_send_to_crm";
    private const string PrefCrmObjectType = "pref_attendee_crm_object_type";

    private readonly EventDataService _dataService;
    private readonly ContactScannerService _contactScanner;
    private readonly ISettingsService _settings;
    private readonly ILogger<AttendeeFormViewModel> _logger;
    /// <summary>
    /// Set only by Initialize. SaveAsync reads its Id when creating.
    /// </summary>
    private EventEntity _event = null!;
    /// <summary>
    /// Null means create mode and non-null means edit mode. It drives IsNewAttendee, the
    /// create-or-update branch in SaveAsync, and whether a scanned contact is re-resolved.
    /// </summary>
    private AttendeeEntity? _originalAttendee;

    /// <summary>
    /// SaveAsync checks this flag to refuse a second save while one is running.
    /// </summary>
    [ObservableProperty] private bool _isSaving;
    [ObservableProperty] private bool _showCrmSection;
    [ObservableProperty] private bool _sendToCrm;

    public bool IsNewAttendee => _originalAttendee == null;
    public string? AttendeeId => _originalAttendee?.Id;
    public int? FormResponseId => _originalAttendee?.FormResponseId;

    /// <summary>
    /// Adopts the row returned by a save so that later saves update it instead of creating a new one.
    /// </summary>
    public void AdoptSaved(AttendeeEntity saved) => _originalAttendee = saved;

    // ===== Section 1: Personal Details =====
    [ObservableProperty] private string _salutation = string.Empty;
    [ObservableProperty] private string _firstName = string.Empty;
    [ObservableProperty] private string _lastName = string.Empty;
    [ObservableProperty] private string _degree = string.Empty;
    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private string _phone = string.Empty;
    [ObservableProperty] private string _mobilePhone = string.Empty;
    [ObservableProperty] private string _jobTitle = string.Empty;
    [ObservableProperty] private string _designation = string.Empty;
    [ObservableProperty] private string _specialty = string.Empty;
    [ObservableProperty] private string _npi = string.Empty;

    // ===== Section 2: Organization =====
    [ObservableProperty] private string _company = string.Empty;
    [ObservableProperty] private string _industry = string.Empty;
    [ObservableProperty] private string _linkedinUrl = string.Empty;

    // ===== Section 3: Address =====
    [ObservableProperty] private string _street1 = string.Empty;
    [ObservableProperty] private string _street2 = string.Empty;
    [ObservableProperty] private string _city = string.Empty;
    [ObservableProperty] private string _state = string.Empty;
    [ObservableProperty] private string _postalCode = string.Empty;
    [ObservableProperty] private string _country = string.Empty;

    // ===== Section 4: Notes =====
    [ObservableProperty] private string _note = string.Empty;

    // ===== Scanner link =====
    public int? ScannedContactId { get; set; }

    // ===== Inline CRM section =====
    [ObservableProperty] private string _crmProviderLabel = "CRM";
    [ObservableProperty] private string _crmObjectType = "contact";

    public AttendeeFormViewModel(
        EventDataService dataService,
        ContactScannerService contactScanner,
        ISettingsService settings,
        ILogger<AttendeeFormViewModel> logger)
    {
        _dataService = dataService;
        _contactScanner = contactScanner;
        _settings = settings;
        _logger = logger;
    }

    public void Initialize(
        EventEntity ev,
        AttendeeEntity? attendee = null,
        bool isFromScan = false,
        int? scannedContactId = null,
        bool showCrm = false,
        string? crmProviderName = null)
    {
        _event = ev;
        // Treat scan-prefill as a new attendee -- otherwise attendee != null would flip us into edit mode.
        _originalAttendee = isFromScan ? null : attendee;
        ScannedContactId = scannedContactId;
        // The CRM section appears only when the caller asks for it and the CRM setting is on. When
        // it is hidden, SaveAsync sends null CRM fields and leaves the preferences untouched.
        ShowCrmSection = showCrm && _settings.CrmEnabled;
        CrmProviderLabel = string.IsNullOrWhiteSpace(crmProviderName) ? "CRM" : crmProviderName.Trim();
        // Stored preferences give the defaults. An existing attendee below can override the object
        // type and can switch SendToCrm on.
        SendToCrm = _settings.GetValue(PrefSendToCrm, false);
        CrmObjectType = NormalizeCrmObjectType(_settings.GetValue(PrefCrmObjectType, "contact"));

        // Populate fields from existing attendee
        if (attendee != null)
        {
            // Null entity values become empty strings so the bindings never see null. SaveAsync
            // turns blanks back into null through TrimToNull.
            Salutation = attendee.Salutation ?? string.Empty;
            FirstName = attendee.FirstName ?? string.Empty;
            LastName = attendee.LastName ?? string.Empty;
            Degree = attendee.Degree ?? string.Empty;
            Email = attendee.Email ?? string.Empty;
            Phone = attendee.Phone ?? string.Empty;
            MobilePhone = attendee.MobilePhone ?? string.Empty;
            // The entity's Title is the job title. The view model's own Title is the page heading,
            // which is set at the end.
            JobTitle = attendee.Title ?? string.Empty;
            Designation = attendee.Designation ?? string.Empty;
            Specialty = attendee.Specialty ?? string.Empty;
            Npi = attendee.Npi ?? string.Empty;
            Company = attendee.Company ?? string.Empty;
            Industry = attendee.Industry ?? string.Empty;
            LinkedinUrl = attendee.LinkedinUrl ?? string.Empty;
            Street1 = attendee.Street1 ?? string.Empty;
            Street2 = attendee.Street2 ?? string.Empty;
            City = attendee.City ?? string.Empty;
            State = attendee.State ?? string.Empty;
            PostalCode = attendee.PostalCode ?? string.Empty;
            Country = attendee.Country ?? string.Empty;
            Note = attendee.Note ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(attendee.CrmObjectType))
                CrmObjectType = NormalizeCrmObjectType(attendee.CrmObjectType);
            // An attendee that already has a CRM object id is shown as sent to CRM, whatever the
            // stored preference says.
            if (!string.IsNullOrWhiteSpace(attendee.CrmObjectId))
                SendToCrm = true;
        }

        // Scan-prefilled attendees count as new, which matches the null _originalAttendee set
        // above.
        Title = attendee == null || isFromScan ? "New Lead" : "Edit Lead";
    }

    public void PrefillFromScannedContact(ScannedContactEntity entity, int? scannedContactId = null)
    {
        ArgumentNullException.ThrowIfNull(entity);
        // Clearing the original attendee forces create mode, even if Initialize was given an
        // existing attendee.
        _originalAttendee = null;
        // An explicit id takes precedence over the entity's own id.
        ScannedContactId = scannedContactId ?? entity.Id;

        // Parsed response fields take priority over the entity's columns. If parsing gives null,
        // each field falls back to the entity value or to empty.
        var contact = TryDeserializeScanned(entity.ResponseJson);
        var first = contact?.FirstName;
        var last = contact?.LastName;
        // The display name is split only when both parsed names are blank. For example, "Ana Maria
        // Lopez" gives first "Ana" and last "Maria Lopez".
        if (string.IsNullOrWhiteSpace(first) && string.IsNullOrWhiteSpace(last))
        {
            var (f, l) = SplitDisplayName(contact?.DisplayName ?? entity.DisplayName);
            first = f;
            last = l;
        }

        FirstName = first ?? string.Empty;
        LastName = last ?? string.Empty;
        Email = contact?.Email ?? entity.Email ?? string.Empty;
        Phone = contact?.Phone ?? entity.Phone ?? string.Empty;
        JobTitle = contact?.JobTitle ?? entity.JobTitle ?? string.Empty;
        Company = contact?.CompanyName ?? entity.CompanyName ?? string.Empty;
        // LinkedIn and address values come only from the parsed response, so they are empty when
        // the response can't be parsed.
        LinkedinUrl = contact?.LinkedinUrl ?? string.Empty;
        Street1 = contact?.Address1 ?? string.Empty;
        Street2 = contact?.Address2 ?? string.Empty;
        City = contact?.City ?? string.Empty;
        State = contact?.State ?? string.Empty;
        PostalCode = contact?.Zip ?? string.Empty;
        Country = contact?.Country ?? string.Empty;
        Title = "New Lead";
    }

    private static (string? first, string? last) SplitDisplayName(string? displayName)
    {
        if (string.IsNullOrWhiteSpace(displayName))
            return (null, null);
        // The split happens at the first space only, so every later word stays in the last name. A
        // single word such as "Cher" gives ("Cher", null).
        var parts = displayName.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 1 ? (parts[0], null) : (parts[0], parts[1]);
    }

    /// <summary>
    /// Parsing is handed to the helper. A null result makes the prefill use the entity values.
    /// </summary>
    private static ScannedContactResponse? TryDeserializeScanned(string json) =>
        Helpers.ContactScannerUiText.TryDeserializeResponse(json);

    /// <summary>
    /// At least one of first name, last name or email must be non-blank. Other fields on their own
    /// are not enough.
    /// </summary>
    public bool IsValid =>
        !string.IsNullOrWhiteSpace(FirstName) ||
        !string.IsNullOrWhiteSpace(LastName) ||
        !string.IsNullOrWhiteSpace(Email);

    public async Task<AttendeeEntity?> SaveAsync()
    {
        // Both an invalid form and a save already in progress return null without setting an
        // error.
        if (!IsValid || IsSaving)
            return null;

        IsSaving = true;
        ClearError();

        var objectType = NormalizeCrmObjectType(CrmObjectType);
        // Preferences are written only when the user could see the CRM controls.
        if (ShowCrmSection)
        {
            _settings.SetValueAsync(PrefSendToCrm, SendToCrm);
            _settings.SetValueAsync(PrefCrmObjectType, objectType);
        }

        // Re-resolve the scanned row with the operator's corrected fields BEFORE the lead save.
        if (_originalAttendee == null && ScannedContactId is int scanId)
        {
            // This runs only for a new attendee linked to a scan, and before the create call, so
            // the scanned record carries the operator's corrections. Blank values are sent as
            // empty strings rather than left out. Phone falls back to the mobile number, so a
            // blank Phone with MobilePhone "555" sends "555".
            try
            {
                var editedFields = new Dictionary<string, object?>
                {
                    ["first_name"] = TrimToNull(FirstName) ?? string.Empty,
                    ["last_name"] = TrimToNull(LastName) ?? string.Empty,
                    ["company_name"] = TrimToNull(Company) ?? string.Empty,
                    ["email"] = string.IsNullOrWhiteSpace(Email) ? string.Empty : Email.Trim().ToLowerInvariant(),
                    ["phone"] = TrimToNull(Phone) ?? TrimToNull(MobilePhone) ?? string.Empty,
                    ["job_title"] = TrimToNull(JobTitle) ?? string.Empty,
                    ["linkedin_url"] = TrimToNull(LinkedinUrl) ?? string.Empty,
                    ["address1"] = TrimToNull(Street1) ?? string.Empty,
                    ["address2"] = TrimToNull(Street2) ?? string.Empty,
                    ["city"] = TrimToNull(City) ?? string.Empty,
                    ["state"] = TrimToNull(State) ?? string.Empty,
                    ["zip"] = TrimToNull(PostalCode) ?? string.Empty,
                    ["country"] = TrimToNull(Country) ?? string.Empty,
                };
                await _contactScanner.ResolveAsync(scanId, editedFields);
            }
            catch (Exception ex)
            {
                // A failed re-resolve is only logged, and the attendee is still saved.
                _logger.LogWarning(ex, "Failed to re-resolve scanned contact {Id} before create", scanId);
            }
        }

        // Blank fields become null, and the email is trimmed and lowercased the same way as in the
        // re-resolve payload. BadgeId is carried over from the original attendee and is null for a
        // new one. The CRM fields are null when the section is hidden, and the object type is sent
        // only when sending is chosen.
        var request = new AttendeeRequest
        {
            Salutation = TrimToNull(Salutation),
            FirstName = TrimToNull(FirstName),
            LastName = TrimToNull(LastName),
            Degree = TrimToNull(Degree),
            Email = string.IsNullOrWhiteSpace(Email) ? null : Email.Trim().ToLowerInvariant(),
            Phone = TrimToNull(Phone),
            MobilePhone = TrimToNull(MobilePhone),
            Title = TrimToNull(JobTitle),
            Designation = TrimToNull(Designation),
            Specialty = TrimToNull(Specialty),
            Npi = TrimToNull(Npi),
            Company = TrimToNull(Company),
            Industry = TrimToNull(Industry),
            LinkedinUrl = TrimToNull(LinkedinUrl),
            Street1 = TrimToNull(Street1),
            Street2 = TrimToNull(Street2),
            City = TrimToNull(City),
            State = TrimToNull(State),
            PostalCode = TrimToNull(PostalCode),
            Country = TrimToNull(Country),
            Note = TrimToNull(Note),
            BadgeId = _originalAttendee?.BadgeId,
            ScannedContactId = ScannedContactId,
            SendToCrm = ShowCrmSection ? SendToCrm : null,
            CrmObjectType = ShowCrmSection && SendToCrm ? objectType : null,
        };

        try
        {
            AttendeeEntity? response;

            // Create is keyed by the event id and update by the attendee id. After a create the
            // caller can pass the result to AdoptSaved so that later saves update that row.
            if (_originalAttendee == null)
                response = await _dataService.CreateAttendeeAsync(_event.Id, request);
            else
                response = await _dataService.UpdateAttendeeAsync(_originalAttendee.Id, request);

            // A null result from the data service counts as a failure with a connection message,
            // and null goes back to the caller.
            if (response == null)
                SetError("Failed to save. Please check your connection and try again.");

            return response;
        }
        catch (Exception ex)
        {
            // Exceptions are logged and shown through the error text rather than rethrown, so the
            // caller only sees null.
            _logger.LogError(ex, "Error saving attendee");
            SetError("An error occurred while saving.");
            return null;
        }
        finally
        {
            // The flag is reset in finally so the form can be saved again after success, failure
            // or an exception.
            IsSaving = false;
        }
    }

    public static string NormalizeCrmObjectType(string? value)
    {
        // Case and surrounding spaces are ignored. Anything other than lead or account, including
        // null or empty, maps to contact; for example, " Lead " gives "lead" and "deal" gives
        // "contact".
        var normalized = (value ?? "contact").Trim().ToLowerInvariant();
        return normalized switch
        {
            "lead" => "lead",
            "account" => "account",
            _ => "contact",
        };
    }

    /// <summary>
    /// Whitespace-only input counts as blank, so "  " gives null and " Bob " gives "Bob".
    /// </summary>
    internal static string? TrimToNull(string? s) =>
        string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
