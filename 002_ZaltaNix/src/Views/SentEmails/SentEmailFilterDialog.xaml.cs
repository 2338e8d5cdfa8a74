/*
 * Modal dialog that edits the current sent-email filters and, when Apply or Reset closes it,
 * leaves a new filter object in Result. The date preset box and the two date pickers are kept in
 * step: choosing a preset fills both dates, and changing a date by hand clears the preset so the
 * range is saved as Custom. _suppressDateEvents stops changes made by code from feeding back into
 * each other. _datesReady ignores date changes raised before Loaded. Campaign, contact, tag and
 * sharing values have no controls here and pass through unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Models.SentEmails;

namespace ZaltaNix.Views.SentEmails;

/// <summary>
/// Modal filter sheet for sent email advanced search.
/// </summary>
public sealed partial class SentEmailFilterDialog
{
    /// <summary>
    /// Captured from the incoming filters so BuildFilters can copy them back; the sender id also
    /// seeds every fresh default.
    /// </summary>
    private readonly int _senderId;
    private readonly int? _campaignId;
    private readonly int? _userContactId;
    private readonly string? _tag;
    private readonly bool? _isSharingEmail;
    /// <summary>
    /// True while code itself sets the preset or dates, so the change callbacks don't treat it as a
    /// user edit.
    /// </summary>
    private bool _suppressDateEvents;
    /// <summary>
    /// Stays false until Loaded, so dates set during construction never clear the preset selection.
    /// </summary>
    private bool _datesReady;

    /// <summary>
    /// Both date properties share OnFilterDateChanged, which relabels the matching picker and may
    /// switch the range to custom.
    /// </summary>
    public static readonly DependencyProperty StartDateProperty =
        DependencyProperty.Register(
            nameof(StartDate),
            typeof(DateTime?),
            typeof(SentEmailFilterDialog),
            new PropertyMetadata(null, OnFilterDateChanged));

    public static readonly DependencyProperty EndDateProperty =
        DependencyProperty.Register(
            nameof(EndDate),
            typeof(DateTime?),
            typeof(SentEmailFilterDialog),
            new PropertyMetadata(null, OnFilterDateChanged));

    public SentEmailFilterDialog(SentEmailFilters current)
    {
        InitializeComponent();

        _senderId = current.SenderId;
        _campaignId = current.CampaignId;
        _userContactId = current.UserContactId;
        _tag = current.Tag;
        _isSharingEmail = current.IsSharingEmail;

        // Custom has no entry; a custom range is shown as no selection (SelectedValue null).
        DatePresetBox.ItemsSource = Enum.GetValues<SentEmailDateRangePreset>()
            .Where(p => p != SentEmailDateRangePreset.Custom)
            .Select(p => new { Name = p.DisplayName(), Value = p })
            .ToList();
        DatePresetBox.DisplayMemberPath = "Name";
        DatePresetBox.SelectedValuePath = "Value";

        // The first entry carries a null value, meaning no status filter.
        var statusItems = new List<object> { new { Name = "Any", Value = (SentEmailStatus?)null } };
        statusItems.AddRange(SentEmailStatusParser.All.Select(s => new
        {
            Name = SentEmailStatusParser.DisplayName(s),
            Value = (SentEmailStatus?)s
        }));
        StatusBox.ItemsSource = statusItems;
        StatusBox.DisplayMemberPath = "Name";
        StatusBox.SelectedValuePath = "Value";
        StatusBox.SelectedValue = current.Status;

        RecipientBox.Text = current.Recipient ?? "";
        SubjectBox.Text = current.Subject ?? "";
        FirstNameBox.Text = current.FirstName ?? "";
        LastNameBox.Text = current.LastName ?? "";
        CompanyBox.Text = current.CompanyName ?? "";

        ApplyPresetToPickers(current);

        Loaded += (_, _) => _datesReady = true;
    }

    public DateTime? StartDate
    {
        get => (DateTime?)GetValue(StartDateProperty);
        set => SetValue(StartDateProperty, value);
    }

    public DateTime? EndDate
    {
        get => (DateTime?)GetValue(EndDateProperty);
        set => SetValue(EndDateProperty, value);
    }

    public SentEmailFilters? Result { get; private set; }

    private void DatePresetBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressDateEvents) return;
        // Clearing the selection gives a null SelectedValue, which returns here without touching
        // the dates.
        if (DatePresetBox.SelectedValue is not SentEmailDateRangePreset preset) return;

        // Gets the preset's dates by applying it to a fresh default filter set; only its dates are
        // used.
        var filters = SentEmailFilters.Default(_senderId);
        filters.ApplyPreset(preset);
        ApplyDates(filters.StartDate, filters.EndDate, preset);
    }

    private static void OnFilterDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not SentEmailFilterDialog dialog) return;

        var picker = e.Property == StartDateProperty ? dialog.StartDatePicker : dialog.EndDatePicker;
        if (picker is not null)
        {
            // The picker shows the date in the current culture's short format, or a prompt when
            // the value is null.
            picker.Content = e.NewValue is DateTime d2 ? d2.ToString("d") : "Pick a date";
        }

        dialog.OnCustomDateChanged();
    }

    private void OnCustomDateChanged()
    {
        // Example: choosing a preset sets both dates while suppressed, so it stays selected;
        // changing a date afterwards through a picker clears it.
        if (!_datesReady || _suppressDateEvents) return;

        _suppressDateEvents = true;
        // Setting null raises SelectionChanged again; the flag makes that handler return at once.
        DatePresetBox.SelectedValue = null;
        _suppressDateEvents = false;
    }

    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        // Result is set before DialogResult, so the caller can read it as soon as ShowDialog
        // returns true.
        Result = BuildFilters();
        DialogResult = true;
        Close();
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // Reset reads no controls and returns the defaults for the same sender.
        Result = SentEmailFilters.Default(_senderId);
        DialogResult = true;
        Close();
    }

    private SentEmailFilters BuildFilters()
    {
        var filters = SentEmailFilters.Default(_senderId);

        // With no preset selected, the picker dates become a custom range; either end may be null.
        if (DatePresetBox.SelectedValue is SentEmailDateRangePreset preset)
        {
            filters.ApplyPreset(preset);
        }
        else
        {
            filters.DatePreset = SentEmailDateRangePreset.Custom;
            filters.StartDate = ToDateOnly(StartDate);
            filters.EndDate = ToDateOnly(EndDate);
        }

        // The "Any" entry yields null here, so no status filter.
        filters.Status = StatusBox.SelectedValue as SentEmailStatus?;
        // Blank or whitespace-only text becomes null; other text is trimmed, so "  Smith " becomes
        // "Smith".
        filters.Recipient = NullIfEmpty(RecipientBox.Text);
        filters.Subject = NullIfEmpty(SubjectBox.Text);
        filters.FirstName = NullIfEmpty(FirstNameBox.Text);
        filters.LastName = NullIfEmpty(LastNameBox.Text);
        filters.CompanyName = NullIfEmpty(CompanyBox.Text);
        filters.CampaignId = _campaignId;
        filters.UserContactId = _userContactId;
        filters.Tag = _tag;
        filters.IsSharingEmail = _isSharingEmail;

        return filters;
    }

    private void ApplyPresetToPickers(SentEmailFilters current)
    {
        _suppressDateEvents = true;
        // A Custom preset has no entry in the box, so it shows as no selection together with its
        // stored dates.
        if (current.DatePreset == SentEmailDateRangePreset.Custom)
        {
            DatePresetBox.SelectedValue = null;
        }
        else
        {
            DatePresetBox.SelectedValue = current.DatePreset;
        }
        // ApplyDates clears the flag itself when done; during construction _datesReady is still
        // false, so these date changes don't clear the preset.
        ApplyDates(current.StartDate, current.EndDate, current.DatePreset);
        _suppressDateEvents = false;
    }

    private void ApplyDates(DateOnly? start, DateOnly? end, SentEmailDateRangePreset preset)
    {
        _suppressDateEvents = true;
        // Dates become midnight DateTime values for the pickers; ToDateOnly drops the time on the
        // way back.
        StartDate = start?.ToDateTime(TimeOnly.MinValue);
        EndDate = end?.ToDateTime(TimeOnly.MinValue);
        // For Custom the box selection is left as it is.
        if (preset != SentEmailDateRangePreset.Custom)
        {
            DatePresetBox.SelectedValue = preset;
        }
        _suppressDateEvents = false;
    }

    private static DateOnly? ToDateOnly(DateTime? value) =>
        value is { } d ? DateOnly.FromDateTime(d) : null;

    private static string? NullIfEmpty(string? s) =>
        string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
