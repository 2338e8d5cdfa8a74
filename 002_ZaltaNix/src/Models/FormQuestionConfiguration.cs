/*
 * Nested record variants describe a form question's extra settings, each carrying only the fields
 * its kind of question uses.
 */
namespace ZaltaNix.Models;

public abstract record FormQuestionConfiguration
{
    public record None : FormQuestionConfiguration;

    /// <summary>
    /// Record equality compares this List by reference, so two Choices built from separate lists
    /// with the same items are unequal.
    /// </summary>
    public record Choices(List<FormChoiceData> Items) : FormQuestionConfiguration;

    public record Rating(int Min, int Max, string MinDescription, string MaxDescription) : FormQuestionConfiguration;

    public record Text(string InputType) : FormQuestionConfiguration;

    public record Multipletext(List<FormMultipleTextItem> Items) : FormQuestionConfiguration;

    public record Matrix(List<string> Columns, List<FormChoiceData> Rows, List<FormChoiceData> ChoiceItems) : FormQuestionConfiguration;

    /// <summary>
    /// Holds only column names and a row count, with no row data.
    /// </summary>
    public record Matrixdynamic(List<string> Columns, int RowCount) : FormQuestionConfiguration;

    public record Slider(double Min, double Max, double Step) : FormQuestionConfiguration;

    public record Html(string Content) : FormQuestionConfiguration;

    public record Image(string Url) : FormQuestionConfiguration;
}
