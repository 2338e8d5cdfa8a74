namespace ZaltaNix.Helpers;

/// <summary>
/// One insight card for the Event Insights dashboard: its title paired with the loaded
/// values (choice bars for the top-lists, a chart mark for the chart card).
/// </summary>
public sealed record EventInsightsCard(
    string Title,
    IReadOnlyList<FormChoiceBar> Bars,
    FormResponseChartMark Chart);

/// <summary>
/// The Event Insights dashboard's loaded state: the totals (attendees, companies,
/// scanners), the time buckets, and one <see cref="EventInsightsCard"/> per group.
/// </summary>
public sealed record EventInsightsSnapshot(
    int TotalAttendees,
    int UniqueCompanies,
    int ScannerCount,
    IReadOnlyList<FormResponseTimeBucket> Time,
    EventInsightsCard Company,
    EventInsightsCard Country,
    EventInsightsCard Scanners,
    EventInsightsCard Specialty,
    EventInsightsCard Source,
    EventInsightsCard Type);
