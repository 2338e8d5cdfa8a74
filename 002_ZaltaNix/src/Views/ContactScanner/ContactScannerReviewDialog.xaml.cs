/*
 * Shows one scanned contact for review and saves the user's corrections. The window merges the
 * parsed response with the stored entity's columns and shows a summary with match status and
 * confidence. The editable boxes come from a ContactScannerReviewFields instance built in
 * Populate. When the response has ambiguous candidates, a radio list lets the user pick one, and
 * the pick's non-blank values are copied into the boxes. Saving collects the box texts into a
 * snake_case dictionary, adds the picked candidate's id, and sends it to ResolveAsync. After the
 * window closes, the opener reads SavedEntity or TryAgainRequested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;
using Wpf.Ui.Controls;
using FontTypography = Wpf.Ui.Controls.FontTypography;
using TextBlock = Wpf.Ui.Controls.TextBlock;

namespace ZaltaNix.Views.ContactScanner;

public partial class ContactScannerReviewDialog : FluentWindow
{
    private readonly ContactScannerService _service;
    private readonly ScannedContactEntity _entity;
    /// <summary>
    /// Parsed from the entity's ResponseJson. It may be null, and then every displayed value falls
    /// back to the entity's own columns.
    /// </summary>
    private readonly ScannedContactResponse? _dto;

    /// <summary>
    /// Stays null until Populate runs, which is why ApplyCandidate, SetIfNotBlank and Value all
    /// tolerate a null here.
    /// </summary>
    private ContactScannerReviewFields? _fields;
    /// <summary>
    /// Set only when the candidate section is shown. While it is null, no apollo_person_id is sent
    /// on save.
    /// </summary>
    private ContactScannerApolloPerson? _selectedCandidate;

    /// <summary>
    /// Set only after a successful ResolveAsync. It stays null when the user cancels or asks to try
    /// again.
    /// </summary>
    public ScannedContactEntity? SavedEntity { get; private set; }
    public bool TryAgainRequested { get; private set; }

    public ContactScannerReviewDialog(ScannedContactEntity entity, int? eventId = null)
    {
        InitializeComponent();

        _service = App.GetService<ContactScannerService>();
        _entity = entity;
        _dto = TryDeserialize(entity.ResponseJson);

        // The event id only changes the button label here. Nothing else in this window reads it.
        PrimarySaveButton.Content = eventId.HasValue ? "Review & Save Attendee" : "Save Scan";

        Populate();
    }

    private void Populate()
    {
        // A non-blank response value wins over the entity column. For example, a response
        // DisplayName of "  " falls back to the entity's DisplayName.
        var displayName = !string.IsNullOrWhiteSpace(_dto?.DisplayName) ? _dto.DisplayName! : _entity.DisplayName;
        var company = !string.IsNullOrWhiteSpace(_dto?.CompanyName) ? _dto.CompanyName! : _entity.CompanyName;

        SummaryName.Text = string.IsNullOrWhiteSpace(displayName) ? "Unidentified" : displayName;
        SummaryCompany.Text = company ?? string.Empty;

        var matchStatus = _dto?.MatchStatus ?? _entity.MatchStatus;
        MatchBadgeText.Text = ContactScannerMatchDisplay.DisplayLabel(matchStatus);
        var matched = ContactScannerMatchDisplay.IsMatched(matchStatus);
        MatchBadge.Background = (System.Windows.Media.Brush)FindResource(matched ? "MlScannerMatchFillBrush" : "ControlFillColorSecondaryBrush");
        MatchBadgeText.Foreground = (System.Windows.Media.Brush)FindResource(matched ? "MlScannerMatchBrush" : "TextFillColorSecondaryBrush");

        // A confidence of 0.55 is shown with P0 formatting (55 percent). Because it is below 0.60,
        // it also reveals the low-confidence note.
        if (_dto?.MatchConfidence is { } c)
        {
            ConfidenceText.Text = $"Confidence: {c:P0}";
            LowConfidenceNote.Visibility = c < 0.60 ? Visibility.Visible : Visibility.Collapsed;
        }
        else
        {
            ConfidenceText.Text = string.Empty;
        }

        // The picker is built before _fields exists. The candidate selected at first is not copied
        // into the boxes. Only a later user pick overwrites the values seeded below.
        BuildCandidatePicker();

        _fields = new ContactScannerReviewFields(FieldsPanel, _dto);
        // Each entry prefers the response value, then the entity column, then an empty string.
        // Address and LinkedIn come only from the response.
        _fields.Build(new Dictionary<ContactScannerFieldKey, string>
        {
            [ContactScannerFieldKey.Name] = displayName ?? string.Empty,
            [ContactScannerFieldKey.JobTitle] = _dto?.JobTitle ?? _entity.JobTitle ?? string.Empty,
            [ContactScannerFieldKey.CompanyName] = company ?? string.Empty,
            [ContactScannerFieldKey.Email] = _dto?.Email ?? _entity.Email ?? string.Empty,
            [ContactScannerFieldKey.Phone] = _dto?.Phone ?? _entity.Phone ?? string.Empty,
            [ContactScannerFieldKey.LinkedinUrl] = _dto?.LinkedinUrl ?? string.Empty,
            [ContactScannerFieldKey.Address] = BuildAddress(_dto) ?? string.Empty,
        });
    }

    private void BuildCandidatePicker()
    {
        CandidatesPanel.Children.Clear();

        // If the detector reports no ambiguity, the section is hidden and _selectedCandidate stays
        // null.
        if (!ContactScannerFieldDivergenceDetector.HasAmbiguousCandidates(_dto))
        {
            CandidatesSection.Visibility = Visibility.Collapsed;
            return;
        }

        CandidatesSection.Visibility = Visibility.Visible;

        var candidates = _dto!.Apollo.Candidates;
        // The default pick is the response's matched Person, or the first candidate when there is
        // none. The null-forgiving accesses depend on the detector having confirmed that
        // candidates exist.
        _selectedCandidate = _dto.Apollo.Person ?? candidates![0];

        for (var i = 0; i < candidates!.Count; i++)
        {
            var candidate = candidates[i];
            // A radio starts checked when its candidate is the selected object or has the same
            // resolved person id under an ordinal comparison.
            var radio = new RadioButton
            {
                GroupName = "apollo_candidates",
                IsChecked = ReferenceEquals(candidate, _selectedCandidate)
                            || (i == 0 && _selectedCandidate is null)
                            || string.Equals(candidate.ResolvedApolloPersonId, _selectedCandidate?.ResolvedApolloPersonId, StringComparison.Ordinal),
                Content = FormatCandidate(candidate),
                Margin = new System.Windows.Thickness(0, 0, 0, 6),
                FontSize = 12,
            };

            // The handler is attached after IsChecked is set, so the initial state raises no
            // event. Only later user clicks call ApplyCandidate.
            radio.Checked += (_, _) =>
            {
                if (radio.IsChecked == true)
                    ApplyCandidate(candidate);
            };

            CandidatesPanel.Children.Add(radio);
        }
    }

    /// <summary>
    /// Example: Name is blank, FirstName is "Ana", LastName is null, Title is "CTO", and company
    /// and email are blank. The result is "Ana · CTO".
    /// </summary>
    private static string FormatCandidate(ContactScannerApolloPerson c)
    {
        var name = !string.IsNullOrWhiteSpace(c.Name) ? c.Name : string.Join(" ", new[] { c.FirstName, c.LastName }.Where(s => !string.IsNullOrWhiteSpace(s)));
        var parts = new List<string> { string.IsNullOrWhiteSpace(name) ? "(Unknown)" : name };
        if (!string.IsNullOrWhiteSpace(c.Title)) parts.Add(c.Title!);
        var company = c.ResolvedCompanyName;
        if (!string.IsNullOrWhiteSpace(company)) parts.Add(company!);
        if (!string.IsNullOrWhiteSpace(c.Email)) parts.Add(c.Email!);
        return string.Join(" · ", parts);
    }

    private void ApplyCandidate(ContactScannerApolloPerson c)
    {
        _selectedCandidate = c;
        if (_fields is null)
            return;

        // Blank candidate values leave the current box text alone. So a field keeps whatever the
        // user typed or an earlier pick set when the new candidate lacks that value.
        SetIfNotBlank(ContactScannerFieldKey.Name, !string.IsNullOrWhiteSpace(c.Name) ? c.Name! : string.Join(" ", new[] { c.FirstName, c.LastName }.Where(s => !string.IsNullOrWhiteSpace(s))));
        SetIfNotBlank(ContactScannerFieldKey.JobTitle, c.Title!);
        SetIfNotBlank(ContactScannerFieldKey.CompanyName, c.ResolvedCompanyName);
        SetIfNotBlank(ContactScannerFieldKey.Email, c.Email!);
        SetIfNotBlank(ContactScannerFieldKey.Phone, c.Phone!);
        SetIfNotBlank(ContactScannerFieldKey.LinkedinUrl, c.LinkedinUrl!);
        // FormattedAddress is used when present. Otherwise the non-blank parts are joined; for
        // example, City "Lyon" and Country "France" give "Lyon, France".
        SetIfNotBlank(ContactScannerFieldKey.Address, !string.IsNullOrWhiteSpace(c.FormattedAddress) ? c.FormattedAddress! : string.Join(", ", new[] { c.StreetAddress, c.City, c.State, c.PostalCode, c.Country }.Where(s => !string.IsNullOrWhiteSpace(s))));
    }

    /// <summary>
    /// Writes the trimmed value only when it is non-blank and a box exists for the key.
    /// </summary>
    private void SetIfNotBlank(ContactScannerFieldKey key, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;
        if (_fields?.Boxes.TryGetValue(key, out var box) == true)
            box.Text = value!.Trim();
    }

    /// <summary>
    /// Errors are caught here and shown in the error bar, so the dialog stays open for another
    /// attempt. The finally block re-enables the button on both paths.
    /// </summary>
    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        ErrorBar.IsOpen = false;
        SavingOverlay.Visibility = Visibility.Visible;
        PrimarySaveButton.IsEnabled = false;

        try
        {
            var name = NullIfEmpty(Value(ContactScannerFieldKey.Name));
            ContactScannerUiText.SplitDisplayName(name, out var first, out var last);
            var address = NullIfEmpty(Value(ContactScannerFieldKey.Address));

            // Blank boxes become null. The combined address text goes into both address and
            // address1.
            var fields = new Dictionary<string, object?>
            {
                ["display_name"] = name,
                ["first_name"] = first,
                ["last_name"] = last,
                ["job_title"] = NullIfEmpty(Value(ContactScannerFieldKey.JobTitle)),
                ["company_name"] = NullIfEmpty(Value(ContactScannerFieldKey.CompanyName)),
                ["email"] = NullIfEmpty(Value(ContactScannerFieldKey.Email)),
                ["phone"] = NullIfEmpty(Value(ContactScannerFieldKey.Phone)),
                ["linkedin_url"] = NullIfEmpty(Value(ContactScannerFieldKey.LinkedinUrl)),
                ["address"] = address,
                ["address1"] = address,
            };

            // The candidate id is added only when a candidate is selected and its resolved id is
            // non-blank.
            if (!string.IsNullOrWhiteSpace(_selectedCandidate?.ResolvedApolloPersonId))
                fields["apollo_person_id"] = _selectedCandidate!.ResolvedApolloPersonId;

            var resolved = await _service.ResolveAsync(_entity.Id, fields);
            SavedEntity = resolved;

            // A true DialogResult tells the opener that SavedEntity holds the resolved record.
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            ErrorBar.Message = "Save failed: " + ex.Message;
            ErrorBar.IsOpen = true;
        }
        finally
        {
            SavingOverlay.Visibility = Visibility.Collapsed;
            PrimarySaveButton.IsEnabled = true;
        }
    }

    private void TryAgain_Click(object sender, RoutedEventArgs e)
    {
        // Closes with a false result and the flag set, so the opener can tell a retry request
        // apart from a plain close.
        TryAgainRequested = true;
        DialogResult = false;
        Close();
    }

    /// <summary>
    /// Order of preference: Address, then Location, then the non-blank parts from Address1 to
    /// Country joined with ", ". It returns null when dto is null or every part is blank.
    /// </summary>
    private static string? BuildAddress(ScannedContactResponse? dto)
    {
        if (dto is null) return null;
        if (!string.IsNullOrWhiteSpace(dto.Address)) return dto.Address;
        if (!string.IsNullOrWhiteSpace(dto.Location)) return dto.Location;
        var joined = string.Join(", ", new[] { dto.Address1, dto.Address2, dto.City, dto.State, dto.Zip, dto.Country }.Where(s => !string.IsNullOrWhiteSpace(s)));
        return string.IsNullOrWhiteSpace(joined) ? null : joined;
    }

    /// <summary>
    /// Returns an empty string before the fields are built.
    /// </summary>
    private string Value(ContactScannerFieldKey k) => _fields?.GetValue(k) ?? string.Empty;
    /// <summary>
    /// For example, "  Ana " becomes "Ana" and "   " becomes null.
    /// </summary>
    private static string? NullIfEmpty(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    private static ScannedContactResponse? TryDeserialize(string? json)
        => ContactScannerUiText.TryDeserializeResponse(json);
}
