/*
 * Shows attendee insights for one event: a metrics row, a time-of-day chart and category charts.
 * Bind stores the event and attendees, builds an id lookup and calls Rebuild, which clears Host
 * and redraws everything from a snapshot made by EventAttendeeInsights.Build. Clicking a metric
 * card, chart bar or time column turns attendee ids into display lines through LineFor and opens a
 * modal drill-down dialog. Picking a row there raises OpenAttendee only when the id matches a
 * bound attendee. Nothing shows until Bind is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using Wpf.Ui.Controls;
using TextBlock = Wpf.Ui.Controls.TextBlock;

namespace ZaltaNix.Views.Congresses;

/// <summary>
/// Attendee insights for one congress — headline metrics, scans by time of day,
/// and per-category bar charts, each opening a drill-down list of attendees.
/// </summary>
public sealed partial class EventInsightsPanel : UserControl
{
    /// <summary>
    /// Stays null until Bind runs, and while it is null Rebuild leaves Host empty.
    /// </summary>
    private EventEntity? _event;
    private IReadOnlyList<AttendeeEntity> _attendees = Array.Empty<AttendeeEntity>();
    /// <summary>
    /// Compares ids by ordinal, case-sensitive matching, and is replaced on every Bind.
    /// </summary>
    private Dictionary<string, AttendeeEntity> _byId = new(StringComparer.Ordinal);

    /// <summary>
    /// Raised when the user picks an attendee inside a drill-down.
    /// </summary>
    public event Action<AttendeeEntity>? OpenAttendee;

    public EventInsightsPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Replaces all bound state and redraws at once, so calling it again refreshes the panel rather
    /// than adding to it.
    /// </summary>
    public void Bind(EventEntity ev, IReadOnlyList<AttendeeEntity> attendees)
    {
        _event = ev;
        _attendees = attendees;
        _byId = new Dictionary<string, AttendeeEntity>(attendees.Count, StringComparer.Ordinal);
        // The indexer overwrites instead of throwing, so if two attendees share an Id the later
        // one wins in lookups.
        foreach (var a in attendees) _byId[a.Id] = a;
        Rebuild();
    }

    private void Rebuild()
    {
        // Clearing first means each Rebuild replaces the previous cards instead of stacking new
        // ones under them.
        Host.Children.Clear();
        if (_event is null) return;

        // Time buckets use the machine's local time zone, so scan times group by the viewer's
        // clock.
        var snap = EventAttendeeInsights.Build(_attendees, TimeZoneInfo.Local);

        Host.Children.Add(MetricsRow(snap));
        Host.Children.Add(TimeSection(snap));
        // The six category cards appear in this fixed order, and any that are null or have no bars
        // are left out.
        AddCategory(snap.Company);
        AddCategory(snap.Country);
        AddCategory(snap.Scanners);
        AddCategory(snap.Specialty);
        AddCategory(snap.Source);
        AddCategory(snap.Type);
    }

    private void AddCategory(EventInsightsCard? card)
    {
        // Skipping null or bar-less cards avoids showing empty chart frames.
        if (card is null || card.Bars.Count == 0) return;

        Host.Children.Add(EventChartChrome.TitledCard(card.Title, null,
            EventChartFactory.Categorical(
                card.Bars,
                card.Chart,
                bar => ShowCategoryDrillDown(bar),
                card.Title)));
    }

    private UIElement TimeSection(EventInsightsSnapshot snap)
    {
        UIElement body;
        // With no time buckets, a caption replaces the chart, but the card and its day-span
        // subtitle are still shown.
        if (snap.Time.Count == 0)
        {
            body = new TextBlock
            {
                Text = "No attendees yet.",
                FontTypography = FontTypography.Caption,
                Appearance = TextColor.Secondary,
            };
        }
        else
        {
            body = EventChartFactory.TimeColumns(
                snap.Time,
                ShowTimeDrillDown,
                "Scans by time of day");
        }

        return EventChartChrome.TitledCard(
            "Scans by time of day",
            EventAttendeeInsights.ScanDaySpanText(snap.Time),
            body);
    }

    private UIElement MetricsRow(EventInsightsSnapshot snap)
    {
        // Five columns: three equal star-width cards with fixed 8-unit gaps in columns 1 and 3,
        // which is why the cards sit in columns 0, 2 and 4.
        var grid = new Grid { Margin = new Thickness(0, 0, 0, 12) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // "N0" adds digit grouping for the current culture, e.g. 1234 becomes "1,234" under en-US.
        var attendees = MetricCard("Total attendees", snap.TotalAttendees.ToString("N0"),
            SymbolRegular.People24, onClick: ShowAllAttendees);
        var companies = MetricCard("Companies", snap.UniqueCompanies.ToString("N0"),
            SymbolRegular.Building24, onClick: ShowAttendeesWithCompany);
        // The scanners card gets no onClick, so it has no chevron, hand cursor or drill-down.
        var scanners = MetricCard("Scanners", snap.ScannerCount.ToString("N0"),
            SymbolRegular.Scan24);

        Grid.SetColumn(attendees, 0);
        Grid.SetColumn(companies, 2);
        Grid.SetColumn(scanners, 4);
        grid.Children.Add(attendees);
        grid.Children.Add(companies);
        grid.Children.Add(scanners);
        return grid;
    }

    private static Border MetricCard(
        string title, string value, SymbolRegular symbol, Action? onClick = null)
    {
        // The caption column stretches and wraps between the auto-sized icon and the chevron,
        // which is added only for clickable cards.
        var header = new Grid();
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var icon = new SymbolIcon
        {
            Symbol = symbol,
            FontSize = 14,
            Margin = new Thickness(0, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Top,
        };
        var caption = new TextBlock
        {
            Text = title,
            FontTypography = FontTypography.Caption,
            Appearance = TextColor.Secondary,
            TextWrapping = TextWrapping.Wrap,
        };
        Grid.SetColumn(icon, 0);
        Grid.SetColumn(caption, 1);
        header.Children.Add(icon);
        header.Children.Add(caption);
        if (onClick is not null)
        {
            // Hint for the tappable cards — tells the viewer they're clickable.
            var chevron = new SymbolIcon
            {
                Symbol = SymbolRegular.ChevronRight24,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Top
            };
            Grid.SetColumn(chevron, 2);
            header.Children.Add(chevron);
        }

        var stack = new StackPanel();
        stack.Children.Add(header);
        stack.Children.Add(new TextBlock
        {
            Text = value,
            FontTypography = FontTypography.Subtitle,
            Margin = new Thickness(0, 8, 0, 0)
        });
        var card = EventChartChrome.Card(stack, new Thickness(0));
        // Screen readers hear title and value together, e.g. "Companies, 12".
        AutomationProperties.SetName(card, title + ", " + value);
        if (onClick is not null)
        {
            card.Cursor = Cursors.Hand;
            // The card must be focusable, or it never gets the keyboard focus that KeyDown needs.
            card.Focusable = true;
            card.ToolTip = "Shows the attendee list";
            card.MouseLeftButtonUp += (_, _) => onClick();
            card.KeyDown += (_, e) =>
            {
                // Enter or Space activates for keyboard / assistive-tech users.
                if (e.Key is Key.Enter or Key.Space)
                {
                    onClick();
                    e.Handled = true;
                }
            };
        }
        return card;
    }

    private void ShowCategoryDrillDown(FormChoiceBar bar)
    {
        // Select is lazy, so each id is looked up only when the dialog enumerates the lines.
        var lines = bar.AttendeeIds.Select(LineFor);
        ShowDrillDown(bar.Label, lines);
    }

    private void ShowTimeDrillDown(FormResponseTimeBucket bucket)
    {
        // The day label follows the current culture's day and month names.
        var day = bucket.DayStart.ToString("ddd MMM d");
        var period = FormResponseTimeBuckets.PeriodLabel(bucket.Period);
        var lines = bucket.AttendeeIds.Select(LineFor);
        ShowDrillDown($"{day} · {period}", lines);
    }

    private void ShowAllAttendees()
    {
        var lines = _attendees.Select(a => LineFor(a.Id));
        ShowDrillDown("All attendees", lines);
    }

    private void ShowAttendeesWithCompany()
    {
        var withCompany = new List<AttendeeEntity>();
        foreach (var a in _attendees)
        {
            // Empty or whitespace-only company values count as having no company, the same test
            // LineFor uses before adding the company suffix.
            if (!string.IsNullOrWhiteSpace(a.Company)) withCompany.Add(a);
        }
        var lines = withCompany.Select(a => LineFor(a.Id));
        ShowDrillDown("Attendees with a company", lines);
    }

    /// <summary>
    /// Maps one id to a display line. An empty id gives "(Unknown)" with a null id. A known id
    /// gives "Name · Company", or just the name when the company is blank. An unknown id is shown
    /// raw, and picking it opens nothing because the callback checks _byId.
    /// </summary>
    private (string Display, string? AttendeeId) LineFor(string id)
    {
        if (string.IsNullOrEmpty(id)) return ("(Unknown)", null);
        if (_byId.TryGetValue(id, out var a))
        {
            var suffix = string.IsNullOrWhiteSpace(a.Company) ? "" : " · " + a.Company;
            return (a.DisplayName + suffix, a.Id);
        }
        return (id, id);
    }

    private void ShowDrillDown(string title, IEnumerable<(string Display, string? AttendeeId)> lines)
    {
        Window dlg = new FormResponseDrillDownDialog(
            title,
            "",
            lines,
            id =>
            {
                // Ids missing from _byId are ignored, so OpenAttendee only ever receives a bound
                // attendee.
                if (_byId.TryGetValue(id, out var a)) OpenAttendee?.Invoke(a);
            });
        // Setting Owner ties the dialog to the window hosting this panel, and ShowDialog blocks
        // until the dialog closes.
        dlg.Owner = Window.GetWindow(this);
        dlg.ShowDialog();
    }
}
