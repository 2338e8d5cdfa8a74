/*
 * View-model for one custom tag input in the send-email compose dialog. The constructor picks
 * exactly one input kind: date wins over time, time over options, and options over text. Options
 * needs at least one option, otherwise the tag falls back to text. Every input kind funnels into
 * the string Value. Changes to SelectedOption, DateValue and TimeValue rewrite Value, and each
 * change to Value calls the owner's callback with the tag id. The constructor writes backing
 * fields directly, so loading the initial value does not fire that callback.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Models.EmailCompose;

/// <summary>
/// Observable item for one biz-defined custom tag in the Send Email compose dialog.
/// Text tags use <see cref="Value"/> bound to a text box; options tags use <see cref="SelectedOption"/>
/// bound to a combo box while keeping <see cref="Value"/> in sync for submit / contact save.
/// </summary>
public partial class SendEmailComposeTagFieldItem : ObservableObject
{
    /// <summary>
    /// Called with (TagId, new value) whenever Value changes after construction. It is never null,
    /// because the constructor checks for it.
    /// </summary>
    private readonly Action<int, string> _onValueChanged;

    [ObservableProperty]
    private string _value = string.Empty;

    [ObservableProperty]
    private SendEmailComposeTagOptionChoice? _selectedOption;

    /// <summary>Date tags only — maps to <see cref="Value"/> as yyyy-MM-dd on change.</summary>
    [ObservableProperty]
    private DateTime? _dateValue;

    /// <summary>Time tags only — maps to <see cref="Value"/> as hh:mm:ss on change.</summary>
    [ObservableProperty]
    private TimeSpan? _timeValue;

    public int TagId { get; }
    public string Label { get; }
    public string? Instructions { get; }
    public bool IsRequired { get; }
    public string TagType { get; }
    public bool IsOptionsField { get; }
    public bool IsDateField { get; }
    public bool IsTimeField { get; }
    public bool IsTextField { get; }

    /// <summary>Hint from the tag's <c>settings.date_format</c>.</summary>
    public string? DateFormatHint { get; }
    /// <summary>Hint from the tag's <c>settings.time_format</c>.</summary>
    public string? TimeFormatHint { get; }

    public ObservableCollection<SendEmailComposeTagOptionChoice> Options { get; } = [];

    public SendEmailComposeTagFieldItem(
        ShareTemplateCustomTagResponse tag,
        string? initialValue,
        Action<int, string> onValueChanged)
    {
        ArgumentNullException.ThrowIfNull(tag);
        ArgumentNullException.ThrowIfNull(onValueChanged);

        TagId = tag.Id;
        // Only optional tags get a suffix, e.g. a tag named "City" becomes "City (Optional)".
        Label = tag.IsRequired ? tag.Name : $"{tag.Name} (Optional)";
        Instructions = tag.Instructions;
        IsRequired = tag.IsRequired;
        TagType = tag.TagType ?? "Text";
        _onValueChanged = onValueChanged;

        IsDateField = tag.IsDate;
        // A tag flagged as both date and time is treated as a date only.
        IsTimeField = tag.IsTime && !tag.IsDate;
        IsOptionsField = !IsDateField && !IsTimeField && tag.IsOptionsField && tag.Options.Count > 0;
        IsTextField = !IsDateField && !IsTimeField && !IsOptionsField;

        if (tag.Settings.TryGetValue("date_format", out var df))
            DateFormatHint = df;
        if (tag.Settings.TryGetValue("time_format", out var tf))
            TimeFormatHint = tf;

        var initial = initialValue ?? string.Empty;

        if (IsOptionsField)
        {
            // The placeholder sits first, so picking it maps Value back to an empty string.
            Options.Add(SendEmailComposeTagOptionChoice.CreatePlaceholder());
            foreach (var option in tag.Options)
                Options.Add(SendEmailComposeTagOptionChoice.FromOption(option, tag.IsList));

            // Backing fields are set here instead of the properties, so neither the change
            // handlers nor the callback run during construction.
            _value = initial;
            _selectedOption = MatchInitialChoice(initial);
        }
        else
        {
            _value = initial;

            if (IsDateField)
                _dateValue = SendEmailCustomTagValidation.ParseApiDate(initial);
            else if (IsTimeField)
                _timeValue = SendEmailCustomTagValidation.ParseApiTime(initial)?.TimeOfDay;
        }
    }

    /// <summary>
    /// Matches by exact ordinal comparison on the choice value. An empty initial value selects the
    /// placeholder. A non-empty value with no match returns null, so the combo box shows nothing
    /// while Value keeps the original text.
    /// </summary>
    private SendEmailComposeTagOptionChoice? MatchInitialChoice(string initial)
    {
        SendEmailComposeTagOptionChoice? placeholder = null;
        foreach (var choice in Options)
        {
            if (choice.IsPlaceholder)
            {
                placeholder = choice;
                continue;
            }

            if (initial.Length > 0 &&
                string.Equals(choice.Value, initial, StringComparison.Ordinal))
                return choice;
        }

        return initial.Length == 0 ? placeholder : null;
    }

    partial void OnValueChanged(string value)
    {
        // The generated setter skips equal values, so the callback runs only on a real change.
        _onValueChanged(TagId, value ?? string.Empty);
    }

    partial void OnSelectedOptionChanged(SendEmailComposeTagOptionChoice? value)
    {
        // Clearing the selection or choosing the placeholder both store an empty string.
        Value = value is null || value.IsPlaceholder ? string.Empty : value.Value;
    }

    partial void OnDateValueChanged(DateTime? value)
    {
        // Clearing the date empties Value. Otherwise the shared helper formats the date for
        // submission.
        Value = value is { } date
            ? SendEmailCustomTagValidation.FormatDateForApi(date)
            : string.Empty;
    }

    partial void OnTimeValueChanged(TimeSpan? value)
    {
        // The time of day is added to today's date because the formatting helper takes a DateTime,
        // not a TimeSpan.
        Value = value is { } time
            ? SendEmailCustomTagValidation.FormatTimeForApi(DateTime.Today.Add(time))
            : string.Empty;
    }
}
