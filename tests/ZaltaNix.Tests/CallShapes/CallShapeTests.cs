/*
 * Checks two conversions on in-memory input. FormQuestionData.FromJson turns a question's JSON
 * node into a typed configuration record, and EventAttendeeInsights.Build summarises attendee rows
 * in a given time zone.
 */
using System.Text.Json.Nodes;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;

namespace ZaltaNix.Tests.CallShapes;

public class CallShapeTests
{
    [Fact]
    public void FormQuestion_MatrixAndSlider_FillTheirRecordsFromJson_WithSliderDefaults()
    {
        var matrix = FormQuestionData.FromJson(JsonNode.Parse("""
            {"name":"q1","type":"matrix","columns":[{"value":"c1"}],
             "rows":[{"value":"r1","text":"Row 1"}],"choices":[{"value":"1"},{"value":"2"}]}
            """)!, 1);
        // A slider with no bounds in its JSON gets 0, 100 and a step of 1.
        var slider = FormQuestionData.FromJson(JsonNode.Parse("""{"name":"q2","type":"slider"}""")!, 1);

        var m = Assert.IsType<FormQuestionConfiguration.Matrix>(matrix.Configuration);
        Assert.Equal(["c1"], m.Columns);
        // Rows keep both value and text, while columns keep only their value.
        Assert.Equal([new FormChoiceData("r1", "Row 1")], m.Rows);
        Assert.Equal(["1", "2"], m.ChoiceItems.Select(c => c.Value));
        Assert.Equal(new FormQuestionConfiguration.Slider(0, 100, 1), slider.Configuration);
    }

    [Fact]
    public void EventInsights_CountsAttendees_CompaniesIgnoringCase_AndScannersWithNoUserAsOne()
    {
        var now = new DateTime(2026, 6, 1, 9, 0, 0, DateTimeKind.Utc);
        AttendeeEntity[] attendees =
        [
            new() { Id = "a", CreatedAt = now, Company = "Acme", UserId = 7 },
            new() { Id = "b", CreatedAt = now, Company = "ACME ", UserId = null },
            new() { Id = "c", CreatedAt = now.AddHours(1), Company = null, UserId = 7 },
        ];

        var snapshot = EventAttendeeInsights.Build(attendees, TimeZoneInfo.Utc);

        Assert.Equal(3, snapshot.TotalAttendees);
        // "Acme" and "ACME " count as one after trimming and ignoring case, and the null company
        // is not counted.
        Assert.Equal(1, snapshot.UniqueCompanies);
        // User 7's two scans count once and the scan with no user counts as one more, which gives
        // 2.
        Assert.Equal(2, snapshot.ScannerCount);
        // One bar per scanner.
        Assert.Equal(2, snapshot.Scanners.Bars.Count);
    }
}
