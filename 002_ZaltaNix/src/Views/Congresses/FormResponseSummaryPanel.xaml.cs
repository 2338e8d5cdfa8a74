/*
 * Builds the Results tab for a congress. BindAsync cancels any earlier load and runs LoadAsync,
 * which finds the congress's form definition (syncing forms once if it is missing locally), reads
 * that form's responses and the responding attendees from the local database, and renders a total,
 * a time strip and one card per question. LoadAsync caches attendee display names in
 * _attendeeNames, and the drill-down handlers read that cache when a chart mark or link is
 * clicked. Unloading the control cancels the load in flight, and failures other than cancellation
 * appear as an inline message.
 */
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using TextBlock = Wpf.Ui.Controls.TextBlock;

namespace ZaltaNix.Views.Congresses;

/// <summary>
/// Results tab: aggregated form responses. Charts are donut / horizontal bars / a response-over-time
/// strip. Every mark drills into the attendees behind it (count→names).
/// Data: the full response snapshot comes from the local DB.
/// </summary>
public sealed partial class FormResponseSummaryPanel : UserControl
{
    /// <summary>
    /// Source for the load in flight, or null when none runs; each BindAsync call replaces it.
    /// </summary>
    private CancellationTokenSource? _loadCts;
    /// <summary>
    /// Maps attendee id to display name with ordinal keys; LoadAsync replaces it wholesale and the
    /// drill-down handlers read it.
    /// </summary>
    private Dictionary<string, string> _attendeeNames = new(StringComparer.Ordinal);

    public FormResponseSummaryPanel()
    {
        InitializeComponent();
        // Leaving the visual tree cancels a pending load so it stops at its next cancellation
        // check.
        Unloaded += OnUnloaded;
    }

    /// <summary>Loads form response summaries for a congress.</summary>
    public async Task BindAsync(EventEntity ev)
    {
        ArgumentNullException.ThrowIfNull(ev);

        // Cancels the previous load so it stops at its next check instead of continuing to
        // populate the panel.
        _loadCts?.Cancel();
        var cts = new CancellationTokenSource();
        _loadCts = cts;

        try
        {
            await LoadAsync(ev, cts.Token);
        }
        catch (OperationCanceledException)
        {
            // tab switched away
        }
        finally
        {
            // Clears the field only if no newer BindAsync has replaced it; otherwise the newer
            // load's source would be lost and OnUnloaded could no longer cancel it.
            if (ReferenceEquals(_loadCts, cts))
                _loadCts = null;
            cts.Dispose();
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _loadCts?.Cancel();
    }

    private async Task LoadAsync(EventEntity ev, CancellationToken cancellationToken)
    {
        // Resets the visibility that ShowNoResponsesYet may have changed on an earlier load, and
        // clears the previous cards.
        LoadingRing.Visibility = Visibility.Visible;
        EmptyHost.Visibility = Visibility.Collapsed;
        SummaryScroller.Visibility = Visibility.Visible;
        SummaryPanel.Children.Clear();

        try
        {
            // A missing or non-positive form id means the congress has no form to summarize.
            if (ev.FormId is null or <= 0)
            {
                SummaryPanel.Children.Add(EmptyState("This congress has no qualification form."));
                return;
            }

            var downloader = App.GetService<FormDownloader>();
            var form = await downloader.GetFormByIdAsync(ev.FormId.Value);

            cancellationToken.ThrowIfCancellationRequested();

            // A local miss triggers one sync and one retry; a second miss falls through to the
            // offline message.
            if (form is null)
            {
                await downloader.SyncFormsAsync();
                cancellationToken.ThrowIfCancellationRequested();

                form = await downloader.GetFormByIdAsync(ev.FormId.Value);
            }

            if (form is null)
            {
                SummaryPanel.Children.Add(EmptyState("Form definition is not available offline yet."));
                return;
            }

            // A null result means the stored field definition could not be parsed.
            var formData = FormData.FromJson(form.Id, form.Name, form.Fields);
            if (formData is null)
            {
                SummaryPanel.Children.Add(EmptyState("Could not parse form definition."));
                return;
            }

            // A context is created per load and disposed when the method exits, on success, early
            // return or exception.
            await using var db = await App.GetService<IDbContextFactory<ZaltaNixDbContext>>().CreateDbContextAsync(cancellationToken);
            // Filters on both event and form, so responses to other forms of the same event are
            // excluded.
            var responses = await db.FormResponses
                .AsNoTracking()
                .Where(r => r.EventId == ev.Id && r.FormId == formData.Id)
                .ToListAsync(cancellationToken);

            if (responses.Count == 0)
            {
                ShowNoResponsesYet();
                return;
            }

            // Gathers distinct non-empty attendee ids so the attendee query fetches only
            // responders; responses without an id later show as "(Unknown)" or their raw id in
            // drill-downs.
            var attendeeIds = new HashSet<string>(StringComparer.Ordinal);
            foreach (var r in responses)
            {
                if (!string.IsNullOrEmpty(r.AttendeeId))
                    attendeeIds.Add(r.AttendeeId);
            }

            var attendeeRows = await db.Attendees
                .AsNoTracking()
                .Where(a => a.EventId == ev.Id && attendeeIds.Contains(a.Id))
                .Select(a => new { a.Id, a.Name, a.FirstName, a.LastName, a.Email })
                .ToListAsync(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Builds a new dictionary rather than mutating the old one; a repeated id keeps the
            // last row's name.
            _attendeeNames = new Dictionary<string, string>(attendeeRows.Count, StringComparer.Ordinal);
            foreach (var a in attendeeRows)
                _attendeeNames[a.Id] = DisplayName(a.Name, a.FirstName, a.LastName, a.Email);

            var summaries = FormResponseSummaryBuilder.Build(formData, responses);
            SummaryPanel.Children.Add(new TextBlock
            {
                Text = $"Total responses: {responses.Count}",
                FontTypography = FontTypography.BodyStrong,
                Margin = new Thickness(0, 0, 0, 16)
            });

            // Buckets span the congress start and end in the local time zone; an empty result
            // skips the time card.
            var buckets = FormResponseTimeBuckets.Buckets(
                responses,
                ev.StartAt,
                ev.EndAt,
                TimeZoneInfo.Local);
            if (buckets.Count > 0)
                SummaryPanel.Children.Add(BuildTimeCard(buckets));

            // The total response count is passed so each card can report partial participation.
            foreach (var summary in summaries)
                SummaryPanel.Children.Add(BuildQuestionCard(summary, responses.Count));
        }
        catch (OperationCanceledException)
        {
            // Rethrown so BindAsync swallows it instead of the generic handler showing an error.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure becomes a message in the panel; the finally block still hides the
            // loading ring.
            SummaryPanel.Children.Add(EmptyState($"Could not load summary: {ex.Message}"));
        }
        finally
        {
            LoadingRing.Visibility = Visibility.Collapsed;
        }
    }

    private UIElement BuildQuestionCard(FormQuestionSummary summary, int totalResponses)
    {
        var stack = new StackPanel();
        stack.Children.Add(new TextBlock
        {
            Text = summary.Title,
            FontTypography = FontTypography.BodyStrong,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 4)
        });

        // For example, 7 answers out of 10 responses reads "7 of 10 responded"; when every
        // response answered, it reads "10 responded".
        stack.Children.Add(new TextBlock
        {
            Text = summary.TotalAnswered < totalResponses
                ? $"{summary.TotalAnswered} of {totalResponses} responded"
                : $"{summary.TotalAnswered} responded",
            FontTypography = FontTypography.Caption,
            Appearance = TextColor.Secondary,
            Margin = new Thickness(0, 0, 0, 8)
        });

        // Open-ended questions get no chart, only a link to the list of answers, or a caption when
        // there are none.
        if (summary.Kind == FormQuestionSummaryKind.Text)
        {
            if (summary.TextResponses is { Count: > 0 })
            {
                stack.Children.Add(ActionLink($"View {summary.TextResponses.Count} open-ended answer(s)…",
                    () => ShowTextDrillDown(summary)));
            }
            else
            {
                stack.Children.Add(new TextBlock
                {
                    Text = "No open-ended answers yet.",
                    FontTypography = FontTypography.Caption,
                    Appearance = TextColor.Secondary
                });
            }
        }
        else if (summary.Bars.Count == 0)
        {
            stack.Children.Add(new TextBlock
            {
                Text = "No chartable answers.",
                FontTypography = FontTypography.Caption,
                Appearance = TextColor.Secondary,
                TextWrapping = TextWrapping.Wrap
            });
        }
        else
        {
            // Numeric questions show a weighted average above their chart when at least one bar
            // label parses as a number.
            if (summary.Kind == FormQuestionSummaryKind.Numeric)
            {
                var avg = AverageNumeric(summary);
                if (avg.HasValue)
                {
                    stack.Children.Add(new TextBlock
                    {
                        Text = $"Average: {avg.Value:0.##}",
                        FontTypography = FontTypography.Caption,
                        Appearance = TextColor.Secondary,
                        Margin = new Thickness(0, 0, 0, 8)
                    });
                }
            }

            // The chart kind picks pie or horizontal bars; clicking a mark opens the attendees
            // behind that bar.
            var chart = FormResponseChartKind.For(summary);
            stack.Children.Add(chart == FormResponseChartMark.Pie
                ? EventChartFactory.Pie(summary.Bars, bar => ShowBarDrillDown(summary.Title, bar), summary.Title + " pie chart")
                : EventChartFactory.HorizontalBars(summary.Bars, bar => ShowBarDrillDown(summary.Title, bar), summary.Title + " bar chart"));
        }

        return EventChartChrome.Card(stack);
    }

    /// <summary>All responses bucketed over the congress span, rendered as a continuous
    /// response-over-time area strip; selecting a bucket reveals who responded then.</summary>
    private UIElement BuildTimeCard(IReadOnlyList<FormResponseTimeBucket> buckets)
        => EventChartChrome.TitledCard(
            "Responses over time",
            hint: null,
            body: EventChartFactory.TimeColumns(buckets, ShowTimeDrillDown, "Responses over time"));

    /// <summary>
    /// Treats each bar label as a value and its count as its weight. For bars "2"×3 and "4"×1 this
    /// gives (6 + 4) / 4 = 3.5. Labels that do not parse with invariant culture are skipped, and it
    /// returns null when none parse, which omits the average line.
    /// </summary>
    private static double? AverageNumeric(FormQuestionSummary summary)
    {
        double sum = 0;
        int weight = 0;
        foreach (var bar in summary.Bars)
        {
            if (!double.TryParse(bar.Label, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                continue;
            sum += value * bar.Count;
            weight += bar.Count;
        }

        return weight > 0 ? sum / weight : null;
    }

    private void ShowBarDrillDown(string questionTitle, FormChoiceBar bar)
    {
        // Unresolved ids fall back to the raw id. Names are sorted and de-duplicated
        // case-insensitively, so two attendees with the same display name appear once.
        var names = bar.AttendeeIds
            .Select(id => _attendeeNames.TryGetValue(id, out var n) ? n : id)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .Distinct(StringComparer.OrdinalIgnoreCase);

        ShowLines(questionTitle, $"{bar.Label} · {bar.Count}", names);
    }

    private void ShowTimeDrillDown(FormResponseTimeBucket bucket)
    {
        // The day label uses the current culture's day and month names.
        var day = bucket.DayStart.ToString("ddd MMM d");
        var period = FormResponseTimeBuckets.PeriodLabel(bucket.Period);
        // Unlike the bar drill-down, names are not de-duplicated here, and an empty id is shown as
        // "(Unknown)".
        var names = bucket.AttendeeIds
            .Select(id => string.IsNullOrEmpty(id) ? "(Unknown)" : _attendeeNames.TryGetValue(id, out var n) ? n : id)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase);

        ShowLines("Responses over time", $"{day} · {period} · {bucket.ResponseCount}", names);
    }

    private void ShowTextDrillDown(FormQuestionSummary summary)
    {
        // TextResponses is non-null here because the link that calls this method is only created
        // when the list has entries.
        var lines = summary.TextResponses!.Select(t =>
        {
            var name = _attendeeNames.TryGetValue(t.AttendeeId, out var n) ? n : t.AttendeeId;
            // A blank name leaves just the answer text, without a prefix.
            return string.IsNullOrWhiteSpace(name) ? t.Text : $"{name}: {t.Text}";
        });

        ShowLines(summary.Title, $"{summary.TextResponses.Count} answer(s)", lines);
    }

    private void ShowLines(string title, string subtitle, IEnumerable<string> lines)
    {
        // Modal dialog owned by the hosting window; the call blocks until the dialog closes.
        var dlg = new FormResponseDrillDownDialog(title, subtitle, lines);
        dlg.Owner = Window.GetWindow(this);
        dlg.ShowDialog();
    }

    private static HyperlinkButton ActionLink(string content, Action onClick)
    {
        var link = new HyperlinkButton
        {
            Content = content,
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(0)
        };
        link.Click += (_, _) => onClick();
        return link;
    }

    private void ShowNoResponsesYet()
    {
        // Swaps the scroller for the empty-state host; LoadAsync restores the scroller on the next
        // load.
        SummaryPanel.Children.Clear();
        SummaryScroller.Visibility = Visibility.Collapsed;
        EmptyHost.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Uses the full name if present, otherwise the trimmed "first last", then the email, then
    /// "Unknown". For example, a blank name with first "Ana" and an empty last name yields "Ana".
    /// </summary>
    private static string DisplayName(string name, string first, string last, string email)
    {
        if (!string.IsNullOrWhiteSpace(name))
            return name;

        var combined = (first + " " + last).Trim();
        return string.IsNullOrWhiteSpace(combined) ? email ?? "Unknown" : combined;
    }

    /// <summary>
    /// Shared style for the inline messages: no form, form unavailable, unparseable form, and load
    /// failures.
    /// </summary>
    private static TextBlock EmptyState(string message) => new()
    {
        Text = message,
        FontTypography = FontTypography.Body,
        TextWrapping = TextWrapping.Wrap,
        Appearance = TextColor.Secondary,
        Margin = new Thickness(0, 12, 0, 0)
    };
}
