/*
 * Shows one stored scanned contact and lets the user edit it. The page loads the row by id from
 * ContactScannerService and parses its stored ResponseJson into a response object. It then fills
 * each section, preferring the parsed values and falling back to the row's own columns, and
 * collapses any row or section whose value is blank. The edit dialog gets the current row,
 * pre-fills its boxes the same way and sends a snake_case patch through UpdateAsync. It hands the
 * saved row back through SavedEntity so the page can repopulate without fetching again; after a
 * cancel or a failed save, the page reloads the row instead.
 */
using System.Windows;
using ZaltaNix.Controls;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;
using Wpf.Ui.Controls;
using MessageBox = Wpf.Ui.Controls.MessageBox;
using Page = System.Windows.Controls.Page;
using StackPanel = System.Windows.Controls.StackPanel;

namespace ZaltaNix.Views.ContactScanner;

/// <summary>
///     Single-contact detail page — match, address, person, candidates and extracted text, with an
///     “Edit” dialog that saves changes through the contact scanner service.
/// </summary>
public partial class ContactScannerDetailPage : Page
{
    /// <summary>
    /// Id of the scanned contact row, fixed at construction and exposed read-only as ScanId.
    /// </summary>
    private readonly int _id;
    private readonly ContactScannerService _service;
    /// <summary>
    /// Row last loaded or returned by the edit dialog; null until LoadAsync finds it, and
    /// Edit_Click does nothing while it is null.
    /// </summary>
    private ScannedContactEntity? _entity;
    /// <summary>
    /// Parsed form of the row's ResponseJson, null whenever TryDeserialize gives null; the address,
    /// person, candidate and extracted-text sections then stay collapsed because they read only
    /// from this object.
    /// </summary>
    private ScannedContactResponse? _dto;
    /// <summary>
    /// Loaded can fire more than once in WPF, so this flag keeps the fetch to a single run.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Starts false, so the extracted text is hidden at first; it keeps its value across
    /// repopulation because PopulateRawText reapplies it.
    /// </summary>
    private bool _showRawText;

    public ContactScannerDetailPage(int id)
    {
        InitializeComponent();
        _id = id;
        _service = App.GetService<ContactScannerService>();
        // Loading waits for Loaded so ApplySplitChrome can walk visual parents, which exist only
        // once the page is in the tree.
        Loaded += OnLoaded;
    }

    public int ScanId => _id;

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen("contact_scanner");
        // Rechecked on every Loaded, not only the first, so the back button follows whatever
        // parent the page currently has.
        ApplySplitChrome();
        if (!_initialized)
        {
            // ConfigureAwait(true) keeps the continuation on the UI thread, which LoadAsync needs
            // because it sets control properties.
            await InitializeAsync().ConfigureAwait(true);
        }
    }

    /// <summary>Runs the initial load once.</summary>
    public async Task InitializeAsync()
    {
        // The flag is set before the await, so a second call made while the first load is still
        // running returns at once instead of starting a parallel load.
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        await LoadAsync().ConfigureAwait(true);
    }

    private void ApplySplitChrome()
    {
        // Any FeatureSplitView ancestor hides the back button; otherwise it is shown.
        var isInSplitView = this.FindVisualParent<FeatureSplitView>() != null;
        BackButton.Visibility = isInSplitView ? Visibility.Collapsed : Visibility.Visible;
    }

    private async Task LoadAsync()
    {
        // The loading state is reset first so a reload from Edit_Click doesn't leave stale content
        // showing while it fetches.
        LoadingState.Visibility = Visibility.Visible;
        EmptyState.Visibility = Visibility.Collapsed;
        DetailContent.Visibility = Visibility.Collapsed;

        try
        {
            // A missing row and any exception both end in the empty state, and the exception
            // details are discarded.
            _entity = await _service.GetByIdAsync(_id).ConfigureAwait(true);
            if (_entity == null)
            {
                ShowEmpty();
                return;
            }

            _dto = TryDeserialize(_entity.ResponseJson);
            Populate();

            // Content is revealed only after Populate returns, so an exception inside Populate
            // shows the empty state instead.
            LoadingState.Visibility = Visibility.Collapsed;
            DetailContent.Visibility = Visibility.Visible;
        }
        catch
        {
            ShowEmpty();
        }
    }

    private void ShowEmpty()
    {
        LoadingState.Visibility = Visibility.Collapsed;
        DetailContent.Visibility = Visibility.Collapsed;
        EmptyState.Visibility = Visibility.Visible;
    }

    private void Populate()
    {
        if (_entity == null)
        {
            return;
        }

        // -----------------------------------------------------------------
        // Header / Match
        // -----------------------------------------------------------------
        var fullName = FirstNonEmpty(_dto?.DisplayName, _entity.DisplayName);
        // If both name sources are blank the title falls back to the feature name.
        HeaderTitle.Text = string.IsNullOrWhiteSpace(fullName) ? "Contact Scanner" : fullName;

        // Human-readable match status.
        SetRow(MatchStatusRow, FieldMatchStatus, ContactScannerMatchDisplay.DisplayLabel(_dto?.MatchStatus ?? _entity.MatchStatus));
        SetRow(MatchStrategyRow, FieldMatchStrategy, _dto?.MatchStrategy);

        // P0 renders a whole percentage, e.g. 0.873 becomes "87%" under en-US formatting; a
        // missing or zero confidence hides the row.
        if (_dto?.MatchConfidence is { } confidence && confidence > 0)
        {
            SetRow(MatchConfidenceRow, FieldConfidence, confidence.ToString("P0"));
        }
        else
        {
            MatchConfidenceRow.Visibility = Visibility.Collapsed;
        }

        SetRow(MatchNameRow, FieldName, fullName);
        SetRow(MatchCompanyRow, FieldCompany, FirstNonEmpty(_dto?.CompanyName, _entity.CompanyName));

        // Technical error only when the scan failed.
        var statusText = _dto?.Status ?? _entity.Status;
        // Only a case-insensitive "failure" counts as failed; the parsed status wins whenever it
        // is not null.
        var failed = string.Equals(statusText, "failure", StringComparison.OrdinalIgnoreCase);
        // For failed scans the parsed error message comes first, then the one taken from the row;
        // otherwise null, which collapses the error row.
        var errorText = failed
            ? FirstNonEmpty(_dto?.ErrorMessage, ContactScannerUiText.TryGetErrorMessage(_entity))
            : null;
        SetRow(MatchErrorRow, FieldError, errorText);

        // -----------------------------------------------------------------
        // Image
        // -----------------------------------------------------------------
        _ = PopulateImageAsync();

        // -----------------------------------------------------------------
        // Address
        // -----------------------------------------------------------------
        PopulateAddress();

        // -----------------------------------------------------------------
        // Apollo person
        // -----------------------------------------------------------------
        PopulatePartner();

        // -----------------------------------------------------------------
        // Candidates
        // -----------------------------------------------------------------
        PopulateCandidates();

        // -----------------------------------------------------------------
        // Raw OCR text
        // -----------------------------------------------------------------
        PopulateRawText();
    }

    /// <summary>
    /// Started without await from Populate, so the other sections fill while the bitmap loads;
    /// failures are caught here and never reach the discarded task.
    /// </summary>
    private async Task PopulateImageAsync()
    {
        // Source order: parsed image URL, then the row's image URL, then the parsed download URL.
        var img = FirstNonEmpty(_dto?.ImageUrl, _entity?.ImageUrl, _dto?.DownloadUrl);
        if (string.IsNullOrWhiteSpace(img))
        {
            ImageSection.Visibility = Visibility.Collapsed;
            return;
        }

        ImageSection.Visibility = Visibility.Visible;
        try
        {
            var cache = App.GetService<ImageCacheService>();
            var bitmap = await cache.GetDecodedBitmapAsync(img, 720).ConfigureAwait(true);
            ScanImage.Source = bitmap;
        }
        catch
        {
            // On a failed load the section stays visible with an empty image.
            ScanImage.Source = null;
        }
    }

    private void PopulateAddress()
    {
        // Street prefers Address1 over the single Address field.
        var address1 = FirstNonEmpty(_dto?.Address1, _dto?.Address);
        var address2 = NonEmpty(_dto?.Address2);
        var city = NonEmpty(_dto?.City);
        var state = NonEmpty(_dto?.State);
        var postal = NonEmpty(_dto?.Zip);
        var country = NonEmpty(_dto?.Country);
        // Location is used only without a country; e.g. Country null and Location "north region"
        // shows "north region" under the label "Location".
        var location = country == null ? NonEmpty(_dto?.Location) : null;

        // If every part is null the section collapses and its rows keep their earlier state.
        var hasAny = address1 != null || address2 != null || city != null || state != null || postal != null
                     || country != null || location != null;

        AddressSection.Visibility = hasAny ? Visibility.Visible : Visibility.Collapsed;
        if (!hasAny)
        {
            return;
        }

        SetRow(AddrStreetRow, FieldStreet, address1);
        SetRow(AddrStreet2Row, FieldStreet2, address2);
        SetRow(AddrCityRow, FieldCity, city);
        SetRow(AddrStateRow, FieldState, state);
        SetRow(AddrPostalRow, FieldPostal, postal);

        if (country != null)
        {
            // The label is written in both branches because the same row is reused when Populate
            // runs again after an edit.
            AddrCountryLabel.Text = "Country";
            SetRow(AddrCountryRow, FieldCountry, country);
        }
        else
        {
            AddrCountryLabel.Text = "Location";
            SetRow(AddrCountryRow, FieldCountry, location);
        }
    }

    private void PopulatePartner()
    {
        var p = _dto?.Apollo?.Person;
        if (p == null)
        {
            PartnerSection.Visibility = Visibility.Collapsed;
            return;
        }

        SetRow(PartnerTitleRow, FieldPartnerTitle, NonEmpty(p.Title));
        SetRow(PartnerEmailRow, FieldPartnerEmail, NonEmpty(p.Email));
        SetRow(PartnerLinkedInRow, FieldPartnerLinkedIn, NonEmpty(p.LinkedinUrl));

        // Reads the row visibilities SetRow has just set, so it must run after the three calls
        // above.
        var anyVisible = PartnerTitleRow.Visibility == Visibility.Visible
                         || PartnerEmailRow.Visibility == Visibility.Visible
                         || PartnerLinkedInRow.Visibility == Visibility.Visible;
        PartnerSection.Visibility = anyVisible ? Visibility.Visible : Visibility.Collapsed;
    }

    private void PopulateCandidates()
    {
        // Cleared first so repopulating after an edit doesn't duplicate candidates.
        CandidatesHost.Items.Clear();
        var candidates = _dto?.Apollo?.Candidates;
        if (candidates == null || candidates.Count == 0)
        {
            CandidatesSection.Visibility = Visibility.Collapsed;
            return;
        }

        CandidatesSection.Visibility = Visibility.Visible;

        foreach (var candidate in candidates)
        {
            // Each candidate gets its own stack: the name, or "Unidentified" when blank, plus a
            // caption for the company when one is present.
            var stack = new StackPanel { Margin = new Thickness(0, 6, 0, 6) };
            stack.Children.Add(new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(candidate.DisplayName) ? "Unidentified" : candidate.DisplayName,
                FontTypography = FontTypography.BodyStrong,
            });
            if (!string.IsNullOrWhiteSpace(candidate.ResolvedCompanyName))
            {
                stack.Children.Add(new TextBlock
                {
                    Text = candidate.ResolvedCompanyName,
                    FontTypography = FontTypography.Caption,
                    Appearance = TextColor.Secondary,
                    Margin = new Thickness(0, 2, 0, 0),
                });
            }

            CandidatesHost.Items.Add(stack);
        }
    }

    private void PopulateRawText()
    {
        var raw = _dto?.Ocr?.RawText;
        // Whitespace-only text hides the whole section.
        if (string.IsNullOrWhiteSpace(raw))
        {
            ExtractedTextSection.Visibility = Visibility.Collapsed;
            return;
        }

        ExtractedTextSection.Visibility = Visibility.Visible;
        RawTextBlock.Text = raw;
        ApplyRawTextVisibility();
    }

    private void ToggleRawText_Click(object sender, RoutedEventArgs e)
    {
        _showRawText = !_showRawText;
        ApplyRawTextVisibility();
    }

    private void ApplyRawTextVisibility()
    {
        RawTextBlock.Visibility = _showRawText ? Visibility.Visible : Visibility.Collapsed;
        ToggleRawTextButton.Content = _showRawText ? "Hide Text" : "Show Text";
    }

    // ---------------------------------------------------------------------
    // Edit — open dialog → save → refresh
    // ---------------------------------------------------------------------
    private async void Edit_Click(object sender, RoutedEventArgs e)
    {
        if (_entity == null)
        {
            return;
        }

        // The window owning the page is set as Owner, and ShowDialog blocks until the dialog
        // closes.
        var dialog = new ContactScannerEditDialog(_entity)
        {
            Owner = Window.GetWindow(this),
        };

        var result = dialog.ShowDialog();
        // SavedEntity is set only after a successful save; in that case the page repopulates from
        // it without a fetch, and in every other case it reloads the stored row.
        if (result == true && dialog.SavedEntity != null)
        {
            _entity = dialog.SavedEntity;
            _dto = TryDeserialize(_entity.ResponseJson);
            Populate();
        }
        else
        {
            // Reload the stored row.
            await LoadAsync().ConfigureAwait(true);
        }
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        // NavigationService is null when the page is not hosted in a navigation container, and
        // then nothing happens.
        if (NavigationService?.CanGoBack == true)
        {
            NavigationService.GoBack();
        }
    }

    // ---------------------------------------------------------------------
    // Helpers
    // ---------------------------------------------------------------------
    private static void SetRow(FrameworkElement row, TextBlock value, string? text)
    {
        // Whitespace-only text hides the row and leaves its old Text in place, unseen.
        if (string.IsNullOrWhiteSpace(text))
        {
            row.Visibility = Visibility.Collapsed;
        }
        else
        {
            row.Visibility = Visibility.Visible;
            value.Text = text;
        }
    }

    private static string? NonEmpty(string? value)
    {
        // Gives the trimmed value, or null for null, empty or whitespace-only input.
        var trimmed = value?.Trim();
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }

    /// <summary>
    /// Each value is trimmed first, so blank entries are skipped and the result is trimmed; null
    /// when every value is blank.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values) => values.Select(NonEmpty).FirstOrDefault(v => v != null);

    private static ScannedContactResponse? TryDeserialize(string? json) =>
        ContactScannerUiText.TryDeserializeResponse(json);
}

/// <summary>
///     Small edit dialog — name, title, company, email, phone, LinkedIn, address. Saves through the contact scanner service.
/// </summary>
public partial class ContactScannerEditDialog : FluentWindow
{
    private readonly ContactScannerService _service;
    /// <summary>
    /// Row being edited; its Id addresses the update.
    /// </summary>
    private readonly ScannedContactEntity _entity;
    /// <summary>
    /// Parsed once in the constructor and used only to pre-fill the boxes.
    /// </summary>
    private readonly ScannedContactResponse? _dto;

    /// <summary>
    /// Set only after UpdateAsync returns; null if the dialog closes any other way.
    /// </summary>
    public ScannedContactEntity? SavedEntity { get; private set; }

    public ContactScannerEditDialog(ScannedContactEntity entity)
    {
        InitializeComponent();
        _service = App.GetService<ContactScannerService>();
        _entity = entity;
        _dto = TryDeserialize(entity.ResponseJson);
        Populate();
    }

    private void Populate()
    {
        // This FirstNonEmpty does not trim, so a value with padding reaches the box as stored.
        DisplayNameBox.Text = FirstNonEmpty(_dto?.DisplayName, _entity.DisplayName) ?? string.Empty;
        JobTitleBox.Text = FirstNonEmpty(_dto?.JobTitle, _entity.JobTitle) ?? string.Empty;
        CompanyBox.Text = FirstNonEmpty(_dto?.CompanyName, _entity.CompanyName) ?? string.Empty;
        EmailBox.Text = FirstNonEmpty(_dto?.Email, _entity.Email) ?? string.Empty;
        PhoneBox.Text = FirstNonEmpty(_dto?.Phone, _entity.Phone) ?? string.Empty;
        // LinkedIn comes only from the parsed response, with no fallback to the row.
        LinkedInBox.Text = _dto?.LinkedinUrl ?? string.Empty;
        AddressBox.Text = BuildAddress(_dto) ?? string.Empty;

        // The note appears for any confidence below 0.6, including 0; a missing confidence leaves
        // the note as it was.
        if (_dto?.MatchConfidence is { } confidence && confidence < 0.6)
        {
            LowConfidenceNote.Visibility = Visibility.Visible;
        }
    }

    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        // Clears an earlier error and disables Save so a second click can't submit again while the
        // update is awaited.
        ErrorBar.IsOpen = false;
        SavingOverlay.Visibility = Visibility.Visible;
        SaveButton.IsEnabled = false;

        try
        {
            var displayName = NullIfEmpty(DisplayNameBox.Text);
            // First and last names are derived from the edited display name, so they always follow
            // it.
            ContactScannerUiText.SplitDisplayName(displayName, out var first, out var last);

            var address = NullIfEmpty(AddressBox.Text);
            // Blank boxes are sent as null, and the one address box value goes under both
            // "address" and "address1".
            var patch = new Dictionary<string, object?>
            {
                ["display_name"] = displayName,
                ["first_name"] = first,
                ["last_name"] = last,
                ["job_title"] = NullIfEmpty(JobTitleBox.Text),
                ["company_name"] = NullIfEmpty(CompanyBox.Text),
                ["email"] = NullIfEmpty(EmailBox.Text),
                ["phone"] = NullIfEmpty(PhoneBox.Text),
                ["linkedin_url"] = NullIfEmpty(LinkedInBox.Text),
                ["address"] = address,
                ["address1"] = address,
            };

            var saved = await _service.UpdateAsync(_entity.Id, patch).ConfigureAwait(true);
            SavedEntity = saved;
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            // The exception text is shown and the dialog stays open for a retry; finally restores
            // the overlay and button on both paths.
            ErrorBar.Message = "Save failed: " + ex.Message;
            ErrorBar.IsOpen = true;
        }
        finally
        {
            SavingOverlay.Visibility = Visibility.Collapsed;
            SaveButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Order is Address, then Location, then the parts joined by commas; e.g. Address1 "5 Main St",
    /// City "Springfield" and Zip "12345" give "5 Main St, Springfield, 12345".
    /// </summary>
    private static string? BuildAddress(ScannedContactResponse? dto)
    {
        if (dto == null)
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(dto.Address))
        {
            return dto.Address;
        }

        // Here Location wins over the separate parts, unlike the page, which shows Location only
        // when there is no country.
        if (!string.IsNullOrWhiteSpace(dto.Location))
        {
            return dto.Location;
        }

        var parts = new[] { dto.Address1, dto.Address2, dto.City, dto.State, dto.Zip, dto.Country }
            .Where(s => !string.IsNullOrWhiteSpace(s));
        var joined = string.Join(", ", parts);
        return string.IsNullOrWhiteSpace(joined) ? null : joined;
    }

    /// <summary>
    /// Skips blank values but returns the first non-blank one untrimmed.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));

    /// <summary>
    /// Non-blank input comes back trimmed; blank input becomes null.
    /// </summary>
    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static ScannedContactResponse? TryDeserialize(string? json) =>
        ContactScannerUiText.TryDeserializeResponse(json);
}
