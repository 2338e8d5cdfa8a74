using ZaltaNix.Models.Responses;

namespace ZaltaNix.Models.EmailCompose;

/// <summary>
/// Picker row for list/fixed custom tags on Send email compose.
/// The control placeholder is a separate choice with empty <see cref="Value"/>;
/// options from the model always have non-empty values.
/// </summary>
public sealed class SendEmailComposeTagOptionChoice
{
    public const string PlaceholderLabel = "Select…";

    /// <summary>
    /// The placeholder is the only choice with an empty value, so an empty value means nothing
    /// chosen.
    /// </summary>
    public static SendEmailComposeTagOptionChoice CreatePlaceholder() =>
        new(value: string.Empty, pickerLabel: PlaceholderLabel, isPlaceholder: true);

    public string Value { get; }
    public string PickerLabel { get; }
    public bool IsPlaceholder { get; }

    private SendEmailComposeTagOptionChoice(string value, string pickerLabel, bool isPlaceholder)
    {
        Value = value;
        PickerLabel = pickerLabel;
        IsPlaceholder = isPlaceholder;
    }

    public static SendEmailComposeTagOptionChoice FromOption(ShareTemplateCustomTagOption option, bool isList)
    {
        ArgumentNullException.ThrowIfNull(option);

        // List tags show the raw value; fixed tags show the display name, but both store
        // option.Value.
        var pickerLabel = isList ? option.Value : option.DisplayName;
        return new SendEmailComposeTagOptionChoice(option.Value, pickerLabel, isPlaceholder: false);
    }

    public override string ToString() => PickerLabel;
}
