using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>Builds the event-attendee analytics cards (group-and-count over the event's attendees).</summary>
public static class EventAttendeeInsights
{
  /// <summary>Categories with at most this many distinct values render as pies; more render as bars.</summary>
  public const int PieMaxDistinct = 5;

  /// <summary>Bar categories keep the top-N by count and merge the rest into "Other".</summary>
  public const int BarTopN = 10;

  /// <summary>Bucket for blank values in the distribution cards.</summary>
  public const string UnknownLabel = "Unknown";

  /// <summary>The merged long-tail bucket name.</summary>
  public const string OtherLabel = "Other";

  /// <summary>
  /// Builds the description card and the group-and-count cards for an event's attendees. Category
  /// values are trimmed and matched case-insensitively. Low-cardinality categories render as
  /// pies, higher-cardinality ones as bars. Blank values are shown as "Unknown" only on Type and
  /// the scanning user; the optional fields (Company, Country, Specialty, Source) leave blank values
  /// out. Distinct users counts the scanning officers.
  /// </summary>
  public static EventInsightsSnapshot Build(IReadOnlyList<AttendeeEntity> attendees, TimeZoneInfo timeZone)
  {
    ArgumentNullException.ThrowIfNull(attendees);
    ArgumentNullException.ThrowIfNull(timeZone);

    // Capacity matches the attendee count because every attendee contributes exactly one
    // (CreatedAt, Id) pair, including those with blank fields.
    var times = new List<(DateTime CreatedAt, string Id)>(attendees.Count);
    // Case-insensitive so "Acme" and "ACME " count as one company; values are trimmed before
    // insertion.
    var companies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    var scanningUsers = new HashSet<int>();
    var groupsByCompany = NewGroups();
    var groupsByCountry = NewGroups();
    var groupsByScanningUser = NewGroups();
    var groupsBySpecialty = NewGroups();
    var groupsBySource = NewGroups();
    var groupsByType = NewGroups();

    foreach (var item in attendees)
    {
      times.Add((item.CreatedAt, item.Id));

      if (!string.IsNullOrWhiteSpace(item.Company))
      {
        companies.Add(item.Company.Trim());
      }

      // A missing UserId is folded into 0, so all attendees without a user count as a single
      // scanning user.
      scanningUsers.Add(item.UserId ?? 0);

      Accumulate(groupsByCompany, item.Company, item.Id, skipEmpty: true);
      Accumulate(groupsByCountry, item.Country, item.Id, skipEmpty: true);
      // Never skips blanks: ScannerLabel always returns non-blank text ("0" at worst), so every
      // attendee lands in some scanner group.
      Accumulate(groupsByScanningUser, ScannerLabel(item), item.Id, skipEmpty: false);
      Accumulate(groupsBySpecialty, item.Specialty, item.Id, skipEmpty: true);
      Accumulate(groupsBySource, item.Source, item.Id, skipEmpty: true);
      Accumulate(groupsByType, item.Type, item.Id, skipEmpty: false);
    }

    var cards = new EventInsightsSnapshot(
        TotalAttendees: attendees.Count,
        UniqueCompanies: companies.Count,
        ScannerCount: scanningUsers.Count,
        Time: FormResponseTimeBuckets.FromItemSpan(times, timeZone),
        Company: Finish("Company", groupsByCompany, minGroups: 1, forceBar: true),
        Country: Finish("Country", groupsByCountry, minGroups: 1, forceBar: true),
        Scanners: Finish("Scans by user", groupsByScanningUser, minGroups: 1, forceBar: false),
        Specialty: Finish("Specialty", groupsBySpecialty, minGroups: 2, forceBar: false),
        Source: Finish("Source", groupsBySource, minGroups: 2, forceBar: false),
        Type: Finish("Type", groupsByType, minGroups: 2, forceBar: false));
    return cards;
  }

  /// <summary>Groups attendees by one key and returns the standard categorical card (pie, bar, or "Other").</summary>
  public static EventInsightsCard? Categorical(
      string title,
      IReadOnlyList<AttendeeEntity> attendees,
      Func<AttendeeEntity, string?> key,
      bool skipEmpty = false,
      int minGroups = 2,
      bool forceBar = false)
  {
    ArgumentNullException.ThrowIfNull(attendees);
    ArgumentNullException.ThrowIfNull(key);

    var groups = NewGroups();
    foreach (var item in attendees)
    {
      Accumulate(groups, key(item), item.Id, skipEmpty);
    }

    return Finish(title, groups, minGroups, forceBar);
  }

  private static Dictionary<string, List<string>> NewGroups() => new(StringComparer.OrdinalIgnoreCase);

  private static void Accumulate(Dictionary<string, List<string>> groups, string? raw, string id, bool skipEmpty)
  {
    if (string.IsNullOrWhiteSpace(raw))
    {
      if (skipEmpty)
      {
        return;
      }

      Add(groups, UnknownLabel, id);
      return;
    }

    Add(groups, raw.Trim(), id);
  }

  private static EventInsightsCard? Finish(
      string title,
      Dictionary<string, List<string>> groups,
      int minGroups,
      bool forceBar)
  {
    // Below minGroups the card is dropped entirely; with minGroups 2, a category where everyone
    // shares one value yields null instead of a single-slice pie.
    if (groups.Count < minGroups)
    {
      return null;
    }

    var ordered = new List<KeyValuePair<string, List<string>>>(groups.Count);
    foreach (var group in groups)
    {
      ordered.Add(group);
    }

    // Descending by count, ties broken alphabetically ignoring case, so the order, and which
    // groups fall past the top N, is stable across runs.
    ordered.Sort((left, right) =>
    {
      var byCount = right.Value.Count.CompareTo(left.Value.Count);
      return byCount != 0 ? byCount : StringComparer.OrdinalIgnoreCase.Compare(left.Key, right.Key);
    });

    var total = 0;
    foreach (var group in ordered)
    {
      total += group.Value.Count;
    }

    // Pie only when not forced and there are at most PieMaxDistinct groups; e.g. 6 groups becomes
    // a bar even without forceBar.
    var mark = forceBar || ordered.Count > PieMaxDistinct ? FormResponseChartMark.Bar : FormResponseChartMark.Pie;

    // Ten or fewer groups are shown in full with no "Other" slice, keeping whatever mark was
    // chosen above.
    if (ordered.Count <= BarTopN)
    {
      return new EventInsightsCard(title, ToBars(ordered, total), mark);
    }

    // Long tail: merge every group past the top N into a trailing "Other" slice, keeping all of its ids.
    var bars = ToBars(ordered, total, BarTopN);
    var otherTotal = 0;
    for (var index = BarTopN; index < ordered.Count; index++)
    {
      otherTotal += ordered[index].Value.Count;
    }

    // An attendee's Id is stored in exactly one group, so the tail's sizes already sum to the
    // exact capacity needed.
    var otherIds = new List<string>(otherTotal);
    for (var index = BarTopN; index < ordered.Count; index++)
    {
      otherIds.AddRange(ordered[index].Value);
    }

    // Percentages use the grand total including the tail; e.g. 12 groups of 5 give ten 8.33% bars
    // plus "Other" with 10 ids at 16.67%.
    bars.Add(new FormChoiceBar(OtherLabel, otherIds.Count, Pct(otherIds.Count, total), otherIds));
    // A merged tail always renders as bars, overriding a pie even when forceBar is false.
    return new EventInsightsCard(title, bars, FormResponseChartMark.Bar);
  }

  /// <summary>
  /// Day span of the first scans as a label ("Jun 1, 2026 – Jun 3, 2026", or one day when they all land
  /// on the same day). Null when there are no buckets.
  /// </summary>
  public static string? ScanDaySpanText(IReadOnlyList<FormResponseTimeBucket> buckets)
  {
    if (buckets.Count == 0)
    {
      return null;
    }

    var first = buckets[0].DayStart;
    var last = first;
    foreach (var bucket in buckets)
    {
      // Buckets are scanned for min and max rather than assuming they are sorted by day.
      if (bucket.DayStart < first)
      {
        first = bucket.DayStart;
      }

      if (bucket.DayStart > last)
      {
        last = bucket.DayStart;
      }
    }

    var firstText = first.ToString("MMM d, yyyy");
    var lastText = last.ToString("MMM d, yyyy");
    // Compares the formatted text, so two distinct DayStart values that format to the same day
    // still give a single date.
    return firstText == lastText ? firstText : $"{firstText} – {lastText}";
  }

  /// <summary>Who scanned an attendee, as the card labels it: the stored name, else the user id (0 when missing).</summary>
  private static string ScannerLabel(AttendeeEntity attendee)
  {
    if (!string.IsNullOrWhiteSpace(attendee.CreatedByUserName))
    {
      return attendee.CreatedByUserName.Trim();
    }

    return (attendee.UserId ?? 0).ToString();
  }

  private static void Add(Dictionary<string, List<string>> groups, string label, string id)
  {
    if (!groups.TryGetValue(label, out var ids))
    {
      ids = [];
      groups[label] = ids;
    }

    // Blank ids still create the group but add no id, so that group's count and percentage leave
    // that attendee out.
    if (!string.IsNullOrEmpty(id))
    {
      ids.Add(id);
    }
  }

  private static List<FormChoiceBar> ToBars(List<KeyValuePair<string, List<string>>> ordered, int total, int take = -1)
  {
    var n = take < 0 ? ordered.Count : take;
    var bars = new List<FormChoiceBar>(n);
    for (var index = 0; index < n; index++)
    {
      var group = ordered[index];
      bars.Add(new FormChoiceBar(group.Key, group.Value.Count, Pct(group.Value.Count, total), group.Value));
    }

    return bars;
  }

  /// <summary>
  /// Zero or negative totals give 0% rather than dividing by zero.
  /// </summary>
  private static double Pct(int n, int total) => total <= 0 ? 0 : 100.0 * n / total;
}
