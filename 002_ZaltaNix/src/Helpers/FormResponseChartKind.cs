using ZaltaNix.Models;

namespace ZaltaNix.Helpers;

/// <summary>
/// Decides what each per-question response view is drawn as: a pie, a bar chart, or no chart.
/// </summary>
public static class FormResponseChartKind
{
    /// <summary>A pie reads as a spread up to about five slices, and no further.</summary>
    public const int PieMaxOptions = 5;

    /// <summary>
    /// Picks the chart for a question type and its number of options. Any type without a chart
    /// falls through to <see cref="FormResponseChartMark.None"/>.
    /// </summary>
    public static FormResponseChartMark For(FormQuestionType type, int optionCount) => type switch
    {
        FormQuestionType.Boolean => FormResponseChartMark.Pie,

        FormQuestionType.Radiogroup or FormQuestionType.Dropdown =>
            optionCount <= PieMaxOptions ? FormResponseChartMark.Pie : FormResponseChartMark.Bar,

        FormQuestionType.Checkbox or FormQuestionType.Rating or FormQuestionType.Ranking or
        FormQuestionType.Tagbox or FormQuestionType.Slider =>
            FormResponseChartMark.Bar,

        _ => FormResponseChartMark.None,
    };

    /// <summary>
    /// Numeric summaries are drawn as bars and text summaries get no chart; any other kind is
    /// decided by the question type and the number of bars.
    /// </summary>
    public static FormResponseChartMark For(FormQuestionSummary summary) => summary.Kind switch
    {
        FormQuestionSummaryKind.Numeric => FormResponseChartMark.Bar,
        FormQuestionSummaryKind.Text => FormResponseChartMark.None,
        _ => For(summary.QuestionType, summary.Bars.Count),
    };
}

/// <summary>One chosen option, and how many attendees chose it.</summary>
public sealed record FormChoiceBar(string Label, int Count, double Percentage, IReadOnlyList<string> AttendeeIds);

/// <summary>One attendee's free-text answer to a question.</summary>
public sealed record FormTextResponse(string AttendeeId, string Text);

/// <summary>
/// Per-question result summary. Bars feed the chart choice: for a kind that is neither Numeric nor
/// Text, its count is the option count, so six bars on a radiogroup or dropdown give a bar chart
/// and five or fewer give a pie. TextResponses is nullable, so callers must check it before reading
/// free-text replies. QuestionType is spelled with its full namespace even though the helper file
/// imports ZaltaNix.Models.
/// </summary>
public sealed record FormQuestionSummary(
    string QuestionName,
    string Title,
    int TotalAnswered,
    IReadOnlyList<FormChoiceBar> Bars,
    FormQuestionSummaryKind Kind,
    IReadOnlyList<FormTextResponse>? TextResponses,
    ZaltaNix.Models.FormQuestionType QuestionType);
