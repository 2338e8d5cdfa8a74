/*
 * Holds the user-contact filter state: twenty free-text fields that default to empty strings, plus
 * nullable greeting, salutation, last-contacted range and deliverability filters. IsActive, Clone,
 * Normalized and SummaryLabels never name the text properties directly. Instead they loop over
 * UserContactTextField.All and read and write through its Get and Set delegates, so each of them
 * skips any text property that is left out of that list. SummaryLabels works on a Normalized copy
 * and turns each set filter into a display chip. Its static overload puts a search chip in front
 * of those chips.
 */
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Models;

public sealed class UserContactSearchCriteria
{
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string Email { get; set; } = "";
    public string Title { get; set; } = "";
    public string CompanyName { get; set; } = "";
    public string ContactType { get; set; } = "";
    public string ContactRole { get; set; } = "";
    public string Level { get; set; } = "";
    public string Territory { get; set; } = "";
    public string Npi { get; set; } = "";
    public string Designation { get; set; } = "";
    public string Specialty { get; set; } = "";
    public string ExternalId { get; set; } = "";
    public string LeadSource { get; set; } = "";
    public string Segment { get; set; } = "";
    public string Tier { get; set; } = "";
    public string Street { get; set; } = "";
    public string City { get; set; } = "";
    public string State { get; set; } = "";
    public string Country { get; set; } = "";
    public string? GreetingType { get; set; }
    public string? Salutation { get; set; }
    public DateTime? LastContactedStart { get; set; }
    public DateTime? LastContactedEnd { get; set; }
    public EmailDeliverabilityKind? EmailDeliverability { get; set; }

    /// <summary>
    /// A greeting, salutation or text field that holds only whitespace does not make the criteria
    /// active, but any date bound or a deliverability choice does.
    /// </summary>
    public bool IsActive =>
        !string.IsNullOrWhiteSpace(GreetingType) ||
        !string.IsNullOrWhiteSpace(Salutation) ||
        LastContactedStart is not null ||
        LastContactedEnd is not null ||
        EmailDeliverability is not null ||
        UserContactTextField.All.Any(f => !string.IsNullOrWhiteSpace(f.Get(this)));

    public static UserContactSearchCriteria Empty { get; } = new();

    /// <summary>
    /// The nullable filters are assigned directly, and the text fields are copied through the Get
    /// and Set delegates of the All list.
    /// </summary>
    public UserContactSearchCriteria Clone()
    {
        var clone = new UserContactSearchCriteria
        {
            GreetingType = GreetingType,
            Salutation = Salutation,
            LastContactedStart = LastContactedStart,
            LastContactedEnd = LastContactedEnd,
            EmailDeliverability = EmailDeliverability
        };
        foreach (var field in UserContactTextField.All)
            field.Set(clone, field.Get(this));

        return clone;
    }

    /// <summary>
    /// Returns a trimmed copy and leaves this instance unchanged. A greeting or salutation that
    /// trims to nothing becomes null, while a blank text field stays an empty string.
    /// </summary>
    public UserContactSearchCriteria Normalized()
    {
        var c = Clone();
        c.GreetingType = NullIfEmpty(c.GreetingType);
        c.Salutation = NullIfEmpty(c.Salutation);
        foreach (var field in UserContactTextField.All)
            field.Set(c, field.Get(c).Trim());

        return c;
    }

    /// <summary>Chip labels for restored filter affordances — one entry per field.</summary>
    public IReadOnlyList<string> SummaryLabels()
    {
        // Working on the normalized copy means chips show trimmed values and blank fields produce
        // no chip.
        var c = Normalized();
        var labels = new List<string>();

        if (c.GreetingType is not null)
        {
            // Any greeting other than Personal, compared without regard to case, is labelled
            // Professional: "personal" gives Greeting: Personal, while "Formal" gives Greeting:
            // Professional.
            var greetingLabel = string.Equals(c.GreetingType, "Personal", StringComparison.OrdinalIgnoreCase)
                ? "Personal"
                : "Professional";
            labels.Add($"Greeting: {greetingLabel}");
        }

        if (!string.IsNullOrEmpty(c.Salutation))
            labels.Add($"Salutation: {c.Salutation}");

        // Text chips follow the order of UserContactTextField.All, so reordering that list
        // reorders the chips.
        foreach (var field in UserContactTextField.All)
            AppendChip(labels, field.ChipPrefix, field.Get(c));

        // Both date bounds collapse into a single chip; for example, with only a start set it
        // reads "Last emailed from" followed by that date.
        if (c.LastContactedStart is not null || c.LastContactedEnd is not null)
            labels.Add(DateRangeChipLabel(c.LastContactedStart, c.LastContactedEnd));

        if (c.EmailDeliverability is { } deliverability)
            labels.Add($"Deliverability: {EmailDeliverabilityStatus.GetDisplayLabel(deliverability)}");

        return labels;
    }

    /// <summary>Filter chips including free-text search (shown before criteria chips).</summary>
    public static IReadOnlyList<string> SummaryLabels(
        UserContactSearchCriteria criteria,
        string? searchText)
    {
        // Null or whitespace search text returns the criteria chips as they are. Otherwise a
        // Search chip with the trimmed text goes first: "  acme " with City set to Paris gives
        // Search: acme, then City: Paris.
        var chips = criteria.SummaryLabels();
        var trimmed = searchText?.Trim() ?? "";
        if (trimmed.Length == 0)
            return chips;

        var result = new List<string>(chips.Count + 1) { $"Search: {trimmed}" };
        result.AddRange(chips);
        return result;
    }

    private static string DateRangeChipLabel(DateTime? start, DateTime? end)
    {
        // Dates use the MMM d, yyyy pattern under the current culture. The final arm covers the
        // case where both bounds are null, which SummaryLabels never passes in.
        return (start, end) switch
        {
            (not null, not null) =>
                $"Last emailed {start.Value:MMM d, yyyy} – {end.Value:MMM d, yyyy}",
            (not null, null) =>
                $"Last emailed from {start.Value:MMM d, yyyy}",
            (null, not null) =>
                $"Last emailed through {end.Value:MMM d, yyyy}",
            _ => "Last emailed"
        };
    }

    private static void AppendChip(List<string> labels, string prefix, string value)
    {
        // Values arrive already trimmed, so a length check alone is enough to skip blank fields.
        if (value.Length == 0)
            return;

        labels.Add($"{prefix}: {value}");
    }

    private static string? NullIfEmpty(string? value)
    {
        // Null, empty and whitespace-only input all return null; anything else comes back trimmed.
        var trimmed = value?.Trim();
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }
}
