/*
 * Builds the day and quarter-hour time choices for scheduling a send, relative to one fixed "now"
 * in a chosen time zone. Now and TimeZone are captured once at construction, so every call works
 * against the same instant. DayOptions is built on first read and cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZaltaNix.Helpers;

public sealed class SendEmailComposeScheduleOptions
{
    /// <summary>
    /// Today plus the following 90 days.
    /// </summary>
    public const int DayCount = 91;
    public const int SlotIntervalMinutes = 15;
    /// <summary>
    /// Days other than today offer slots from 6:00 through 23:45.
    /// </summary>
    public const int FutureDayStartMinute = 6 * 60;
    public const int LastSlotMinute = (23 * 60) + 45;

    private IReadOnlyList<DateTime>? _dayOptions;

    public SendEmailComposeScheduleOptions(DateTimeOffset? now = null, TimeZoneInfo? timeZone = null)
    {
        TimeZone = timeZone ?? TimeZoneInfo.Local;
        Now = now ?? DateTimeOffset.Now;
    }

    public DateTimeOffset Now { get; }
    public TimeZoneInfo TimeZone { get; }

    /// <summary>
    /// UTC is shown as "UTC"; other zones show their standard name, even during daylight time.
    /// </summary>
    public string TimeZoneDisplayName =>
        TimeZone.Id.Equals("UTC", StringComparison.OrdinalIgnoreCase)
            ? "UTC"
            : TimeZone.StandardName;

    public IReadOnlyList<DateTime> DayOptions =>
        _dayOptions ??= BuildDayOptions();

    private IReadOnlyList<DateTime> BuildDayOptions()
    {
        // Today comes from the chosen zone's calendar, not the machine's.
        var today = TimeZoneInfo.ConvertTime(Now, TimeZone).Date;
        var days = new DateTime[DayCount];
        for (var i = 0; i < DayCount; i++)
        {
            days[i] = today.AddDays(i);
        }

        return days;
    }

    public IReadOnlyList<TimeSpan> TimeSlots(DateTime day)
    {
        var currentTime = TimeZoneInfo.ConvertTime(Now, TimeZone);
        // Today rounds the current minute down to a 15-minute boundary and adds one interval:
        // 10:07 gives 607/15*15+15 = 615, which is 10:15, and exactly 10:15 gives 10:30. Every
        // other day, including past ones, starts at 6:00.
        var firstMinute = day.Date == currentTime.Date
            ? ((currentTime.Hour * 60) + currentTime.Minute) / SlotIntervalMinutes * SlotIntervalMinutes + SlotIntervalMinutes
            : FutureDayStartMinute;

        // From 23:45 on, the first minute is 1440 or more, so today has no slots left.
        if (firstMinute > LastSlotMinute)
        {
            return [];
        }

        var slots = new List<TimeSpan>();
        for (var minute = firstMinute; minute <= LastSlotMinute; minute += SlotIntervalMinutes)
        {
            var hour = minute / 60;
            var minuteOfHour = minute % 60;
            if (hour > 23)
            {
                break;
            }

            slots.Add(new TimeSpan(hour, minuteOfHour, 0));
        }

        return slots;
    }

    public static string DayLabel(DateTime day) =>
        day.ToString("dddd, MMMM d, yyyy", CultureInfo.CurrentCulture);

    /// <summary>
    /// Today's date only carries the slot for formatting; 13:30 prints as "1:30 PM" in a US English
    /// culture.
    /// </summary>
    public static string TimeLabel(TimeSpan slot) =>
        DateTime.Today.Add(slot).ToString("h:mm tt", CultureInfo.CurrentCulture);
}
