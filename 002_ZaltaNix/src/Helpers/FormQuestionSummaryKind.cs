namespace ZaltaNix.Helpers;

/// <summary>Which Admin tab summary shape to show for a display question (choice bar vs numeric vs text).</summary>
public enum FormQuestionSummaryKind
{
    /// <summary>
    /// Summary shape the Admin tab draws for one question.
    /// </summary>
    Choices,
    Numeric,
    Text,
}
