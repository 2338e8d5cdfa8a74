using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
///     One (day x period) histogram bucket in the event's display time zone.
///     <paramref name="DayStart" /> is the zoned local date at midnight with
///     <see cref="DateTimeKind.Unspecified" /> so it can be used directly as an X-axis position.
/// </summary>
public sealed record FormResponseTimeBucket(
    DateTime DayStart,
    FormResponseDayPeriod Period,
    int ResponseCount,
    IReadOnlyList<string> AttendeeIds);

/// <summary>
///     Buckets submitted-at timestamps into calendar days (in an event display <see cref="TimeZoneInfo" />)
///     x three <see cref="FormResponseDayPeriod" />s for an event-wide "vs time" chart. When the
///     event start/end are known, the X axis covers every day of that inclusive window; when the span is
///     long, the window gets clamped to the first <see cref="MaxInclusiveDays" /> inclusive days.
///     <see cref="FormResponseTimeBucket.AttendeeIds" /> holds the non-empty attendee ids of each bucket.
/// </summary>
public static class FormResponseTimeBuckets
{
    public const int MaxInclusiveDays = 366;

    /// <summary>
    /// Enum declaration order sets the period order within each day in the result.
    /// </summary>
    private static readonly FormResponseDayPeriod[] Periods = Enum.GetValues<FormResponseDayPeriod>();

    public static IReadOnlyList<FormResponseTimeBucket> Buckets(
        IReadOnlyList<FormResponseEntity> responses,
        DateTime? eventStart,
        DateTime? eventEnd,
        TimeZoneInfo timeZone)
    {
        ArgumentNullException.ThrowIfNull(responses);
        var items = new List<(DateTime When, string AttendeeId)>(responses.Count);
        foreach (var r in responses)
        {
            items.Add((r.SubmittedAt, r.AttendeeId ?? string.Empty));
        }

        return FromTimestamps(items, eventStart, eventEnd, timeZone);
    }

    /// <summary>Overload over (UTC or unspecified kind) timestamps + attendee id</summary>
    public static IReadOnlyList<FormResponseTimeBucket> FromTimestamps(
        IReadOnlyList<(DateTime When, string AttendeeId)> items,
        DateTime? eventStart,
        DateTime? eventEnd,
        TimeZoneInfo timeZone)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(timeZone);
        var zoned = Zone(items, timeZone);

        var days = new SortedSet<DateTime>();
        // Event days are seeded before response days so the axis covers the whole event even on
        // days with no responses; responses outside the window add their own days without the day
        // cap.
        AddInclusiveRange(days, eventStart, eventEnd, timeZone);
        foreach (var (when, _) in zoned)
        {
            days.Add(StartOfDay(when));
        }

        return Assemble(zoned, days);
    }

    /// <summary>
    ///     Buckets days across the items' own span.
    /// </summary>
    public static IReadOnlyList<FormResponseTimeBucket> FromItemSpan(
        IReadOnlyList<(DateTime When, string AttendeeId)> items,
        TimeZoneInfo timeZone)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(timeZone);
        var zoned = Zone(items, timeZone);
        if (zoned.Count == 0)
        {
            return [];
        }

        // Scanning every item is needed because the input is not assumed to be sorted by time.
        var first = StartOfDay(zoned[0].When);
        var last = first;
        foreach (var (when, _) in zoned)
        {
            var d = StartOfDay(when);
            if (d < first)
            {
                first = d;
            }

            if (d > last)
            {
                last = d;
            }
        }

        var days = new SortedSet<DateTime>();
        AddDayRange(days, first, last);
        return Assemble(zoned, days);
    }

    /// <summary>3 bands in the zoned timestamp's local clock (12:00 / 17:00 / else)</summary>
    public static FormResponseDayPeriod PeriodFor(DateTime zonedLocal) =>
        zonedLocal.Hour switch
        {
            < 12 => FormResponseDayPeriod.Morning,
            < 17 => FormResponseDayPeriod.Afternoon,
            _ => FormResponseDayPeriod.Evening,
        };

    public static string PeriodLabel(FormResponseDayPeriod period) =>
        period switch
        {
            FormResponseDayPeriod.Morning => "Morning",
            FormResponseDayPeriod.Afternoon => "Afternoon",
            FormResponseDayPeriod.Evening => "Evening",
            var p => p.ToString(),
        };

    /// <summary>
    ///     DB values: typically UTC with <see cref="DateTimeKind.Utc" />;
    ///     legacy/local rows may be stored as <c>Local</c> — we convert them to the
    ///     event <see cref="TimeZoneInfo" /> from the proper UTC basis. Kind-unspecified
    ///     rows are treated as UTC.
    /// </summary>
    internal static DateTime ToZoned(DateTime value, TimeZoneInfo zone)
    {
        // Converting to UTC first makes the later conversion to the event zone correct whatever
        // kind the stored value has.
        var utc = value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => TimeZoneInfo.ConvertTimeToUtc(value),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc),
        };
        return TimeZoneInfo.ConvertTimeFromUtc(utc, zone);
    }

    private static List<(DateTime When, string AttendeeId)> Zone(
        IReadOnlyList<(DateTime When, string AttendeeId)> items,
        TimeZoneInfo timeZone)
    {
        var list = new List<(DateTime When, string AttendeeId)>(items.Count);
        foreach (var (when, attendeeId) in items)
        {
            list.Add((ToZoned(when, timeZone), attendeeId ?? string.Empty));
        }

        return list;
    }

    private static IReadOnlyList<FormResponseTimeBucket> Assemble(
        List<(DateTime When, string AttendeeId)> zoned,
        SortedSet<DateTime> days)
    {
        // When there are no days, such as no event dates and no responses, the result is empty
        // rather than a grid of empty slots.
        if (days.Count == 0)
        {
            return [];
        }

        // Pre-seed every (day, period) slot so empty slots still exist on the chart.
        var cells = new Dictionary<(DateTime Day, FormResponseDayPeriod Period), Cell>(
            days.Count * Periods.Length);
        foreach (var day in days)
        {
            foreach (var p in Periods)
            {
                cells[(day, p)] = new Cell();
            }
        }

        foreach (var (when, attendeeId) in zoned)
        {
            var key = (StartOfDay(when), PeriodFor(when));
            // Every response day was added to the days set, but FromItemSpan can cap its range, so
            // responses on days past the cap are left out.
            if (cells.TryGetValue(key, out var cell))
            {
                cell.Count++;
                if (attendeeId.Length > 0)
                {
                    cell.Ids.Add(attendeeId);
                }
            }
        }

        // Output is day-major in ascending order, then by period, giving days × 3 buckets; 2 days
        // give 6 buckets.
        var result = new List<FormResponseTimeBucket>(days.Count * Periods.Length);
        foreach (var day in days)
        {
            foreach (var p in Periods)
            {
                var cell = cells[(day, p)];
                result.Add(new FormResponseTimeBucket(day, p, cell.Count, cell.Ids));
            }
        }

        return result;
    }

    /// <summary>Adds every zoned calendar day from start to end (inclusive), or whichever of the two is known</summary>
    private static void AddInclusiveRange(
        SortedSet<DateTime> days,
        DateTime? eventStart,
        DateTime? eventEnd,
        TimeZoneInfo timeZone)
    {
        DateTime? startDay = eventStart is { } s ? StartOfDay(ToZoned(s, timeZone)) : null;
        DateTime? endDay = eventEnd is { } e ? StartOfDay(ToZoned(e, timeZone)) : null;
        // With only one known date, only that day is added instead of a range.
        if (startDay is { } a && endDay is { } b)
        {
            AddDayRange(days, a, b);
            return;
        }

        if (startDay is not null)
        {
            days.Add(startDay.Value);
        }

        if (endDay is not null)
        {
            days.Add(endDay.Value);
        }
    }

    private static void AddDayRange(SortedSet<DateTime> days, DateTime start, DateTime end)
    {
        // Swapped bounds are reordered so an end date before the start still gives a range.
        if (end < start)
        {
            (start, end) = (end, start);
        }

        // The cap counts inclusive days: a start on day 1 keeps days 1 through 366.
        var cap = start.AddDays(MaxInclusiveDays - 1);
        if (end > cap)
        {
            end = cap;
        }

        for (var x = start; x <= end; x = x.AddDays(1))
        {
            days.Add(x);
        }
    }

    /// <summary>
    /// Unspecified kind lets days from different sources compare equal as set and dictionary keys.
    /// </summary>
    private static DateTime StartOfDay(DateTime zonedLocal) => new(zonedLocal.Year, zonedLocal.Month, zonedLocal.Day, 0, 0, 0, DateTimeKind.Unspecified);

    private sealed class Cell
    {
        public int Count;
        public readonly List<string> Ids = [];
    }
}
