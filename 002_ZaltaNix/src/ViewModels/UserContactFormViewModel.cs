/*
 * Backs a contact create/edit form. InitializeAsync reads team capabilities to decide which fields
 * are shown and whether a US state is mandatory. It then fills the bindable fields either from an
 * existing entity or from blank defaults plus an optional search query. Change hooks keep the
 * greeting preview and the address visibility flags and labels in step, while
 * _suppressCountryChange lets code set Country without running the user-driven reset. A snapshot
 * taken after loading and after each successful save lets HasChanges detect edits, and
 * SaveContactAsync validates, then creates or updates and maps HTTP failures to messages.
 */
using System.Collections.Generic;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Refit;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Requests;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public sealed partial class UserContactFormViewModel(
    UserContactDataService contactDataService,
    ITeamCapabilitiesService teamCapabilities,
    ILogger<UserContactFormViewModel> logger,
    ContactSalutationService? salutations = null) : BaseViewModel
{
    private readonly UserContactDataService _contactDataService = contactDataService;
    private readonly ITeamCapabilitiesService _teamCapabilities = teamCapabilities;
    private readonly ILogger<UserContactFormViewModel> _logger = logger;
    private readonly ContactSalutationService? _salutations = salutations;
    /// <summary>
    /// Null for a new contact and the loaded entity's id when editing; SaveContactAsync uses it to
    /// pick create or update, and DeleteContactAsync returns false while it is null.
    /// </summary>
    private int? _contactId;
    /// <summary>
    /// Captured from team capabilities during initialization and used only to build the message for
    /// a 403 response on save.
    /// </summary>
    private string? _crmDisplayName;
    private IReadOnlyList<ContactSalutationEntity> _salutationRows = [];

    public IReadOnlyList<ContactSalutationEntity> SalutationRows
    {
        get => _salutationRows;
        set
        {
            // A null assignment becomes an empty list, and the preview is rebuilt because whether
            // the salutation counts as a suffix depends on these rows.
            _salutationRows = value ?? [];
            UpdateGreetingPreview();
        }
    }
    /// <summary>
    /// Holds the Snapshot string of the values as last loaded or saved, compared against the
    /// current one by HasChanges.
    /// </summary>
    private string _originalSnapshot = string.Empty;

    public IReadOnlyList<GeoCodeOption> Countries { get; } = CountryData.PickerItems;
    public IReadOnlyList<GeoCodeOption> UsStates { get; } = UsStateData.PickerItems;
    public IReadOnlyList<GeoCodeOption> CaProvinces { get; } = CaProvinceData.PickerItems;
    [ObservableProperty] private string _formTitle = "New Contact";
    [ObservableProperty] private bool _isEdit;
    [ObservableProperty] private bool _isSaving;
    [ObservableProperty] private string? _apiError;
    [ObservableProperty] private bool _hasApiError;

    [ObservableProperty] private bool _isGreetingProfessional = true;
    [ObservableProperty] private string _greetingPreview = string.Empty;
    [ObservableProperty] private string _salutation = "Dr.";
    [ObservableProperty] private string _firstName = string.Empty;
    [ObservableProperty] private string _lastName = string.Empty;
    [ObservableProperty] private string _suffix = string.Empty;
    [ObservableProperty] private string _jobTitle = string.Empty;
    [ObservableProperty] private string _companyName = string.Empty;
    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private string _address1 = string.Empty;
    [ObservableProperty] private string _address2 = string.Empty;
    [ObservableProperty] private string _locality = string.Empty;
    [ObservableProperty] private string _administrativeArea = string.Empty;
    [ObservableProperty] private string _postalCode = string.Empty;
    [ObservableProperty] private string _country = string.Empty;
    [ObservableProperty] private bool _showAddressSection = true;
    [ObservableProperty] private bool _showCompanyField = true;
    [ObservableProperty] private bool _showTitleField = true;
    [ObservableProperty] private bool _requiresUsState;
    [ObservableProperty] private string? _stateError;
    /// <summary>
    /// While true, OnCountryChanged returns at once, so programmatic Country assignments neither
    /// clear AdministrativeArea nor re-enter the US enforcement; anyone who sets it must call
    /// NotifyAddressChrome themselves.
    /// </summary>
    private bool _suppressCountryChange;

    public bool HasStateError => !string.IsNullOrEmpty(StateError);
    public bool IsCountryLocked => RequiresUsState;
    public bool IsCountryEditable => !RequiresUsState;
    public bool ShowAddressDetails => RequiresUsState || !string.IsNullOrEmpty(Country);
    public bool ShowUsStatePicker => UserContactUsState.IsUnitedStates(Country);
    public bool ShowCaProvincePicker => Country == "CA";
    /// <summary>
    /// The free-text state box appears only when address details are visible and no US or Canadian
    /// picker applies, so the three state inputs never show together.
    /// </summary>
    public bool ShowFreeStateField => ShowAddressDetails && !ShowUsStatePicker && !ShowCaProvincePicker;
    public string PostalCodeLabel => ShowUsStatePicker ? "ZIP Code" : ShowCaProvincePicker ? "Postal Code" : "ZIP / Postal Code";
    public string StateFieldLabel => ShowUsStatePicker ? "State" : ShowCaProvincePicker ? "Province" : "State / Province";

    public bool CanDelete => IsEdit;
    public UserContactEntity? SavedContact { get; private set; }

    public Task InitializeAsync(UserContactEntity? existing)
        => InitializeAsync(existing, null);

    public async Task InitializeAsync(UserContactEntity? existing, string? prepopulatedQuery)
    {
        var capabilities = await _teamCapabilities.GetAsync();
        RequiresUsState = capabilities.UserContactUsStateRequired;
        // The address section is forced on whenever a US state is required, even if the address
        // capability is off, because the state must then be entered.
        ShowAddressSection = capabilities.UserContactAddressEnabled || RequiresUsState;
        ShowCompanyField = capabilities.UserContactCompanyNameEnabled;
        ShowTitleField = true;
        _crmDisplayName = capabilities.CrmDisplayName;

        // Cleared so that a result from an earlier save is not reported after re-initializing.
        SavedContact = null;

        if (existing == null)
        {
            IsEdit = false;
            FormTitle = "New Contact";
            _contactId = null;
            ClearFields();
            // Any default other than "Personal", compared case-insensitively and including null,
            // starts the form in professional mode.
            IsGreetingProfessional = !string.Equals(
                capabilities.DefaultGreetingType,
                "Personal",
                StringComparison.OrdinalIgnoreCase);
            Salutation = "Dr.";
            ApplyPrepopulatedQuery(prepopulatedQuery);
            // LoadSalutationRowsAsync writes the backing field directly, so the explicit
            // UpdateGreetingPreview call that follows is what refreshes the preview with the
            // loaded rows.
            await LoadSalutationRowsAsync();
            UpdateGreetingPreview();
            EnforceUnitedStatesCountry();
            NotifyAddressChrome();
            // The snapshot is taken after the query and defaults are applied, so a prefilled name
            // or email does not count as an unsaved change.
            CaptureSnapshot();
            return;
        }

        IsEdit = true;
        FormTitle = "Edit Contact";
        _contactId = existing.Id;
        // Mirrors the new-contact rule: only a stored "Personal" selects personal mode, while
        // ToRequest writes "Formal" or "Personal" back.
        IsGreetingProfessional = !string.Equals(
            existing.GreetingType,
            "Personal",
            StringComparison.OrdinalIgnoreCase);
        Salutation = existing.Salutation ?? string.Empty;
        FirstName = existing.FirstName ?? string.Empty;
        LastName = existing.LastName ?? string.Empty;
        Suffix = existing.Suffix ?? string.Empty;
        JobTitle = existing.Title ?? string.Empty;
        CompanyName = existing.CompanyName ?? string.Empty;
        Email = existing.Email ?? string.Empty;
        Address1 = existing.Address1 ?? string.Empty;
        Address2 = existing.Address2 ?? string.Empty;
        Locality = existing.Locality ?? string.Empty;
        PostalCode = existing.PostalCode ?? string.Empty;
        // Suppression keeps the Country assignment from clearing the area and from running
        // OnCountryChanged's reset while the stored values are loaded.
        _suppressCountryChange = true;
        // US-only contacts must not display other countries saved on the legacy record.
        Country = RequiresUsState ? PreservedUnitedStatesCountry(existing.Country) : CountryData.Resolve(existing.Country);
        // The area is resolved against the country already chosen, so a US value goes through
        // UsStateData, a "CA" value through CaProvinceData, and others are just trimmed.
        AdministrativeArea = ResolveArea(Country, existing.AdministrativeArea);
        _suppressCountryChange = false;
        await LoadSalutationRowsAsync();
        UpdateGreetingPreview();
        NotifyAddressChrome();
        // The snapshot is captured before US enforcement: if a required-US contact had a non-US or
        // empty country, the switch to "US" below makes HasChanges true so the correction counts
        // as an edit.
        CaptureSnapshot();
        EnforceUnitedStatesCountry();
        if (RequiresUsState)
        {
            // After enforcement may have changed Country to "US", the area is resolved again
            // against the US state list.
            AdministrativeArea = ResolveArea(Country, AdministrativeArea);
        }

        NotifyAddressChrome();
    }

    public void EnforceUnitedStatesCountry()
    {
        if (!RequiresUsState || UserContactUsState.IsUnitedStates(Country))
        {
            return;
        }

        // Setting Country under suppression skips OnCountryChanged, so the existing
        // AdministrativeArea is kept rather than cleared, and NotifyAddressChrome is called by
        // hand afterwards.
        _suppressCountryChange = true;
        Country = "US";
        _suppressCountryChange = false;

        NotifyAddressChrome();
    }

    private static string PreservedUnitedStatesCountry(string? country)
    {
        var trimmed = country?.Trim() ?? "";
        // A stored value that is not recognized as the United States becomes empty rather than
        // being shown; for example, a stored " US " is kept as "US" if IsUnitedStates accepts it.
        return UserContactUsState.IsUnitedStates(trimmed) ? trimmed : "";
    }

    private void ClearFields()
    {
        FirstName = string.Empty; LastName = string.Empty; Suffix = string.Empty; JobTitle = string.Empty;
        CompanyName = string.Empty; Email = string.Empty; Address1 = string.Empty; Address2 = string.Empty;
        Locality = string.Empty; AdministrativeArea = string.Empty; PostalCode = string.Empty; Country = string.Empty;
    }

    /// <summary>Puts an email into the email field, or splits search text into first/last name.</summary>
    public void ApplyPrepopulatedQuery(string? query)
    {
        // Null or whitespace-only input leaves every field unchanged.
        var trimmed = query?.Trim() ?? string.Empty;
        if (trimmed.Length == 0)
        {
            return;
        }

        if (ValidationHelper.IsValidEmail(trimmed))
        {
            Email = trimmed;
            return;
        }

        // Empty entries are dropped, so runs of spaces between words do not produce blank name
        // parts.
        var parts = trimmed.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length == 1)
        {
            FirstName = TitleCase(parts[0]);
            return;
        }

        if (parts.Length == 2)
        {
            FirstName = TitleCase(parts[0]);
            LastName = TitleCase(parts[1]);
            return;
        }

        // With three or more words, all but the last form the first name; "mary ann SMITH" becomes
        // FirstName "Mary ann" and LastName "Smith", since TitleCase lowercases everything after
        // the first character.
        FirstName = TitleCase(string.Join(' ', parts[..^1]));
        LastName = TitleCase(parts[^1]);
    }

    private static string TitleCase(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        // Only the first character is uppercased and the rest is lowercased, so "mcDONALD" becomes
        // "Mcdonald".
        return char.ToUpperInvariant(value[0]) + value[1..].ToLowerInvariant();
    }

    partial void OnIsGreetingProfessionalChanged(bool value)
    {
        UpdateGreetingPreview();
    }

    partial void OnSalutationChanged(string value)
    {
        UpdateGreetingPreview();
    }

    partial void OnFirstNameChanged(string value)
    {
        UpdateGreetingPreview();
    }

    partial void OnLastNameChanged(string value)
    {
        UpdateGreetingPreview();
    }

    partial void OnAdministrativeAreaChanged(string value)
    {
        // Any state error is cleared as soon as the area changes, so a stale "State is required"
        // message disappears once a value is picked.
        if (!string.IsNullOrEmpty(StateError))
        {
            StateError = null;
        }
    }

    /// <summary>Show/hide US or Canada state/province inputs based on selected country.</summary>
    partial void OnCountryChanged(string value)
    {
        if (_suppressCountryChange)
        {
            return;
        }

        // When a US state is required, a non-US choice is reverted to "US" under suppression so
        // this hook does not run again for the reverted value.
        if (RequiresUsState && !UserContactUsState.IsUnitedStates(value))
        {
            _suppressCountryChange = true;
            Country = "US";
            _suppressCountryChange = false;
        }

        // The area is cleared on every user country change, including a reverted one, because a
        // state or province from the old country's list would not fit the new one.
        AdministrativeArea = string.Empty;
        NotifyAddressChrome();
    }

    partial void OnRequiresUsStateChanged(bool value)
    {
        NotifyAddressChrome();
    }

    partial void OnStateErrorChanged(string? value)
    {
        OnPropertyChanged(nameof(HasStateError));
    }

    /// <summary>State/province picker vs free-text field for other countries.</summary>
    private void NotifyAddressChrome()
    {
        // These computed properties have no change notification of their own, so every change to
        // Country or RequiresUsState must come through here.
        OnPropertyChanged(nameof(IsCountryLocked));
        OnPropertyChanged(nameof(IsCountryEditable));
        OnPropertyChanged(nameof(ShowAddressDetails));
        OnPropertyChanged(nameof(ShowUsStatePicker));
        OnPropertyChanged(nameof(ShowCaProvincePicker));
        OnPropertyChanged(nameof(ShowFreeStateField));
        OnPropertyChanged(nameof(PostalCodeLabel));
        OnPropertyChanged(nameof(StateFieldLabel));
    }

    private static string ResolveArea(string country, string? raw)
    {
        if (UserContactUsState.IsUnitedStates(country))
        {
            return UsStateData.Resolve(raw);
        }

        if (country == "CA")
        {
            return CaProvinceData.Resolve(raw);
        }

        return raw?.Trim() ?? "";
    }


    /// <summary>
    /// Builds the read-only greeting line. Personal mode shows the first name only.
    /// </summary>
    public string UpdateGreetingPreview()
    {
        string preview;
        if (!IsGreetingProfessional)
        {
            // In personal mode a blank first name shows the placeholder "Jane", so the preview is
            // never empty.
            var personal = string.IsNullOrWhiteSpace(FirstName) ? "Jane" : FirstName.Trim();
            preview = personal;
        }
        else
        {
            var salutation = Salutation.Trim();
            // Whether the salutation is treated as a suffix depends on SalutationRows; if loading
            // failed, the rows stay empty.
            var isMcc = ContactSalutationMenu.IsSuffix(salutation, SalutationRows);
            preview = ContactSalutationMenu.FormalPreview(salutation, FirstName.Trim(), LastName.Trim(), isMcc);
        }

        GreetingPreview = preview;
        return preview;
    }

    private async Task LoadSalutationRowsAsync()
    {
        if (_salutations is null)
        {
            return;
        }

        // A failed load is logged as a warning and leaves the previous rows in place, so the form
        // still opens.
        try
        {
            var snapshot = await _salutations.LoadSnapshotAsync();
            _salutationRows = snapshot.Rows;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not load contact salutations");
        }
    }

    /// <summary>True if any form fields differ from the loaded data.</summary>
    public bool HasChanges => Snapshot() != _originalSnapshot;

    private void CaptureSnapshot() => _originalSnapshot = Snapshot();

    /// <summary>
    /// The unit separator keeps adjacent fields apart, so "ab"+"c" and "a"+"bc" give different
    /// snapshots; the boolean appears as "True" or "False".
    /// </summary>
    private string Snapshot()
        => string.Join("\u001F", IsGreetingProfessional, Salutation, FirstName, LastName, Suffix, JobTitle,
            CompanyName, Email, Address1, Address2, Locality, AdministrativeArea, PostalCode, Country);

    /// <summary>Returns false and sets error message if required fields are missing.</summary>
    public bool Validate(out string? error)
    {
        StateError = null;
        error = null;
        // Only the first failing rule in this chain is reported in error, but the state check
        // below runs independently, so both messages can be set at once.
        if (string.IsNullOrWhiteSpace(FirstName)) { error = "First name is required."; }
        else if (string.IsNullOrWhiteSpace(LastName)) { error = "Last name is required."; }
        else if (string.IsNullOrWhiteSpace(Email)) { error = "Email is required."; }
        else if (!ValidationHelper.IsValidEmail(Email.Trim())) { error = "Please enter a valid email address."; }
        else if (IsGreetingProfessional && string.IsNullOrWhiteSpace(Salutation))
        {
            error = "Salutation is required for a professional greeting.";
        }

        if (RequiresUsState)
        {
            // Enforcement can change Country to "US" here without clearing the area, so the
            // emptiness check sees whatever area was already chosen.
            EnforceUnitedStatesCountry();

            if (string.IsNullOrWhiteSpace(AdministrativeArea))
            {
                StateError = "State is required";
            }
        }

        // Returns false when either message is set; a failure with only StateError leaves error
        // null.
        return error == null && StateError == null;
    }

    public UserContactRequest ToRequest() => new()
    {
        GreetingType = IsGreetingProfessional ? "Formal" : "Personal",
        Salutation = NullIfEmpty(Salutation),
        FirstName = FirstName.Trim(),
        LastName = LastName.Trim(),
        Suffix = NullIfEmpty(Suffix),
        Title = NullIfEmpty(JobTitle),
        CompanyName = NullIfEmpty(CompanyName),
        Email = Email.Trim().ToLowerInvariant(),
        Address1 = NullIfEmpty(Address1),
        Address2 = NullIfEmpty(Address2),
        Locality = NullIfEmpty(Locality),
        AdministrativeArea = NullIfEmpty(AdministrativeArea),
        PostalCode = NullIfEmpty(PostalCode),
        Country = NullIfEmpty(Country)
    };

    public async Task<bool> SaveContactAsync()
    {
        // If only the state check failed, err is null, so ApiError stays cleared and the problem
        // shows through StateError alone; IsSaving is never set on this path.
        if (!Validate(out var err)) { ApiError = string.IsNullOrEmpty(err) ? null : err; HasApiError = !string.IsNullOrEmpty(err); return false; }
        IsSaving = true;
        HasApiError = false;
        ApiError = null;
        try
        {
            var request = ToRequest();
            UserContactEntity? result = _contactId == null
                ? await _contactDataService.CreateContactAsync(request)
                : await _contactDataService.UpdateContactAsync(_contactId.Value, request);
            // A null result from either service call counts as a save failure with a generic
            // connectivity message.
            if (result == null)
            {
                ApiError = "Failed to save contact. Please check your connection and try again.";
                HasApiError = true;
                return false;
            }

            SavedContact = result;
            // Re-snapshotting after success makes HasChanges false until the user edits again.
            CaptureSnapshot();
            return true;
        }
        catch (ApiException apiEx) when (apiEx.StatusCode == HttpStatusCode.Forbidden)
        {
            ApiError = UserContactCreateAccess.CreateForbiddenMessage(_crmDisplayName);
            HasApiError = true;
            return false;
        }
        catch (ApiException apiEx) when (apiEx.StatusCode == HttpStatusCode.UnprocessableEntity)
        {
            // A 422 body is parsed for field messages instead of showing a generic error.
            ApplyServerValidation(apiEx.Content);
            return false;
        }
        catch (Exception ex) { _logger.LogError(ex, "Save contact failed"); ApiError = "Error: " + ex.Message; HasApiError = true; return false; }
        finally { IsSaving = false; }
    }

    public async Task<bool> DeleteContactAsync()
    {
        // Deletion is possible only for a loaded contact, matching CanDelete being tied to IsEdit.
        if (_contactId == null) return false;
        IsSaving = true;
        try
        {
            var ok = await _contactDataService.DeleteContactAsync(_contactId.Value);
            if (!ok) { ApiError = "Failed to delete contact."; HasApiError = true; }
            return ok;
        }
        catch (Exception ex) { _logger.LogError(ex, "Delete contact failed"); ApiError = "Error: " + ex.Message; HasApiError = true; return false; }
        finally { IsSaving = false; }
    }

    private void ApplyServerValidation(string? json)
    {
        // The "administrative_area" message goes to StateError so it shows beside the state input,
        // while every other message goes into Others.
        var read = ApiValidationMessages.ReadField(json, "administrative_area");
        if (!string.IsNullOrWhiteSpace(read.Field))
        {
            StateError = read.Field;
        }

        if (read.Others.Count > 0)
        {
            // Other field messages take priority and are shown together, one per line.
            ApiError = string.Join("\n", read.Others);
            HasApiError = true;
            return;
        }

        if (string.IsNullOrWhiteSpace(read.Field))
        {
            // A 422 with no readable messages at all falls back to the generic failure text.
            ApiError = "Failed to save contact. Please check your connection and try again.";
            HasApiError = true;
            return;
        }

        // Only a state message was returned, so the general banner is cleared and the error shows
        // at the state input alone.
        ApiError = null;
        HasApiError = false;
    }

    /// <summary>
    /// Whitespace-only values become null and the rest are trimmed, so the request never carries
    /// blank strings.
    /// </summary>
    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
