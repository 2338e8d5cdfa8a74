namespace ZaltaNix.Helpers;

/// <summary>
/// Which chart Admin shows per open-text question.
/// </summary>
public enum FormResponseChartMark
{
    /// <summary>Keyword frequency in a half-donut.</summary>
    Pie,
    /// <summary>Distinct answers ranked by count, top 10.</summary>
    Bar,
    /// <summary>Chart hidden; only the response count is shown.</summary>
    None,
}
