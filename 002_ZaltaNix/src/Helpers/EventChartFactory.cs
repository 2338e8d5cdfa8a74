/*
 * Builds LiveCharts2 chart controls for event response data: a pie or horizontal bar chart over
 * choice counts, and day-grouped columns over time buckets. Each public builder turns its input
 * list into series styled from EventChartPalette. It then calls Name for automation text and
 * cursor, BindClick to map a pressed point back to the input item, and Host to wrap the chart in a
 * fixed-height Grid. The caller's callback runs only when the pressed point resolves to an item,
 * and for choices only when that item's count is above zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Dynamic;
using System.Linq.Expressions;
using System.Net.Http;
using System.IO;
using System.Text.Encodings.Web;
using System.Media;
using System.Resources;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Bugsnag;
using DriveInfo = System.IO.DriveInfo;
using Path = System.IO.Path;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Brush = System.Windows.Media.Brush;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using Control = System.Windows.Controls.Control;
using DataGrid = System.Windows.Controls.DataGrid;
using FileAccess = System.IO.FileAccess;
using Image = System.Windows.Controls.Image;
using Key = System.Windows.Input.Key;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using ProgressBar = System.Windows.Controls.ProgressBar;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;

namespace ZaltaNix.Helpers;

/// <summary>LiveCharts2 hosts for event analytics — theme-aware, touch-host, click-to-drill.</summary>
public static class EventChartFactory
{
    /// <summary>
    /// Doughnut for MCQ / checkbox / dropdown / boolean. <paramref name="onSlice"/> receives the
    /// <see cref="FormChoiceBar"/> for the tapped slice (caller resolves responses).
    /// </summary>
    public static FrameworkElement Pie(
        IReadOnlyList<FormChoiceBar> bars,
        Action<FormChoiceBar> onSlice,
        string automationName)
    {
        // Maps each series name back to its bar for click lookup; with duplicate labels the later
        // bar overwrites the earlier one, so either slice resolves to the last bar with that
        // label.
        var byLabel = new Dictionary<string, FormChoiceBar>(bars.Count, StringComparer.Ordinal);
        var slices = new ISeries[bars.Count];
        for (var i = 0; i < bars.Count; i++)
        {
            // Copies into per-iteration locals so each slice's formatter lambdas capture their own
            // count, percentage and label rather than shared loop state.
            var local = bars[i];
            byLabel[local.Label] = local;
            var count = local.Count;
            var pct = local.Percentage;
            var label = local.Label;
            // One single-value series per bar, so a slice is identified by its series, which is
            // why the click handler reads Series.Name. Example: count 5, percentage 41.7 gives the
            // data label "5 (42%)".
            slices[i] = new PieSeries<double>
            {
                Values = new[] { (double)count },
                Name = label,
                Fill = EventChartPalette.PaintAt(i),
                Stroke = EventChartPalette.SliceStroke(),
                DataLabelsPaint = EventChartPalette.OnFillLabelPaint(),
                DataLabelsSize = 12,
                DataLabelsPosition = PolarLabelsPosition.Middle,
                DataLabelsFormatter = _ => $"{count} ({pct:0}%)",
                ToolTipLabelFormatter = _ => $"{label}: {count} ({pct:0}%)",
            };
        }

        // AnimationsSpeed of 1 ms makes redraws effectively instant.
        var chart = new PieChart
        {
            Series = slices,
            InitialRotation = -90,
            LegendPosition = LegendPosition.Right,
            LegendTextPaint = EventChartPalette.AxisLabelPaint(),
            TooltipPosition = TooltipPosition.Top,
            TooltipBackgroundPaint = EventChartPalette.TooltipFillPaint(),
            TooltipTextPaint = EventChartPalette.TooltipTextPaint(),
            AnimationsSpeed = TimeSpan.FromMilliseconds(1),
            Background = System.Windows.Media.Brushes.Transparent,
        };
        // Name sets MinHeight 120; Host runs afterwards and overrides MinHeight with the host
        // height, so this order matters.
        Name(chart, automationName);
        // Slices with a zero count are ignored, as are names that are not in byLabel.
        BindClick(chart, point =>
        {
            var label = point.Context.Series.Name;
            if (label != null && byLabel.TryGetValue(label, out var bar) && bar.Count > 0)
                onSlice(bar);
        });
        return Host(chart, 220);
    }

    /// <summary>Bar / row / pyramid orientation → horizontal bar. Picks Pie vs Bar from mark.</summary>
    public static FrameworkElement Categorical(
        IReadOnlyList<FormChoiceBar> bars,
        FormResponseChartMark mark,
        Action<FormChoiceBar> onPick,
        string automationName) =>
        mark == FormResponseChartMark.Pie
            ? Pie(bars, onPick, automationName)
            : HorizontalBars(bars, onPick, automationName);

    /// <summary>Horizontal <see cref="RowSeries{TModel}"/>; <paramref name="onBar"/> fires on bar tap.</summary>
    public static FrameworkElement HorizontalBars(
        IReadOnlyList<FormChoiceBar> bars,
        Action<FormChoiceBar> onBar,
        string automationName)
    {
        // Labels and values stay index-aligned with bars; that index is what FormatBar,
        // FormatBarTooltip and the click handler use to find the bar again.
        var labels = new string[bars.Count];
        var values = new double[bars.Count];
        for (var i = 0; i < bars.Count; i++)
        {
            labels[i] = bars[i].Label;
            values[i] = bars[i].Count;
        }

        // A RowSeries has a single Fill, so per-bar colours are held here and applied to each
        // point in OnPointMeasured.
        var fills = new SolidColorPaint[bars.Count];
        for (var i = 0; i < bars.Count; i++)
            fills[i] = EventChartPalette.PaintAt(i);

        // With no bars, fills is empty and the palette's first paint becomes the series default.
        var bar = new RowSeries<double>
        {
            Values = values,
            Name = "Responses",
            Fill = fills.Length > 0 ? fills[0] : EventChartPalette.PaintAt(0),
            Stroke = null,
            MaxBarWidth = 22,
            DataLabelsPaint = EventChartPalette.OnFillLabelPaint(),
            DataLabelsSize = 11,
            DataLabelsPosition = DataLabelsPosition.End,
            DataLabelsFormatter = p => FormatBar(bars, p),
            YToolTipLabelFormatter = p => FormatBarTooltip(bars, p),
        };

        // Replaces each measured bar's fill with the palette colour for its index, giving every
        // row its own colour inside one series.
        bar.OnPointMeasured(point =>
        {
            if (point.Visual == null) return;
            var index = point.Index;
            // Casting to uint turns a negative index into a huge value, so one comparison rejects
            // both negative and too-large indexes.
            if ((uint)index >= (uint)fills.Length) return;
            point.Visual.Fill = fills[index];
        });

        var chart = new CartesianChart
        {
            Series = new ISeries[] { bar },
            XAxes = new ICartesianAxis[]
            {
                new Axis
                {
                    // For a row series the X axis carries the counts; MinLimit 0 anchors every bar
                    // at zero.
                    MinLimit = 0,
                    LabelsPaint = EventChartPalette.AxisLabelPaint(),
                    SeparatorsPaint = EventChartPalette.SeparatorPaint(),
                    TextSize = 11,
                },
            },
            YAxes = new ICartesianAxis[]
            {
                new Axis
                {
                    // Category axis: MinStep 1 with ForceStepToMin shows every label, and
                    // IsInverted puts the first bar at the top.
                    Labels = labels,
                    LabelsPaint = EventChartPalette.AxisLabelPaint(),
                    TextSize = 12,
                    MinStep = 1,
                    ForceStepToMin = true,
                    IsInverted = true,
                    SeparatorsPaint = EventChartPalette.SeparatorPaint(),
                },
            },
            LegendPosition = LegendPosition.Hidden,
            TooltipPosition = TooltipPosition.Top,
            TooltipBackgroundPaint = EventChartPalette.TooltipFillPaint(),
            TooltipTextPaint = EventChartPalette.TooltipTextPaint(),
            ZoomMode = ZoomAndPanMode.None,
            FindingStrategy = FindingStrategy.ExactMatch,
            AnimationsSpeed = TimeSpan.FromMilliseconds(1),
            Background = System.Windows.Media.Brushes.Transparent,
        };
        Name(chart, automationName);
        // The point index is the bar index because values were built in bars order.
        BindClick(chart, point =>
        {
            var i = point.Index;
            if ((uint)i >= (uint)bars.Count) return;
            var picked = bars[i];
            if (picked.Count > 0) onBar(picked);
        });
        // Height grows 36 px per bar with a 140 px floor. Example: 3 bars give 108, so 140 is
        // used; 6 bars give 216.
        return Host(chart, Math.Max(140, bars.Count * 36));
    }

    /// <summary>
    /// Grouped columns for datetime axes: category groups = days, series = Morning / Afternoon / Evening.
    /// </summary>
    public static FrameworkElement TimeColumns(
        IReadOnlyList<FormResponseTimeBucket> buckets,
        Action<FormResponseTimeBucket> onBucket,
        string automationName)
    {
        // Keyed by (day, period); a repeated key keeps the last bucket. daySet removes duplicate
        // days while days records them in first-seen order.
        var map = new Dictionary<(DateTime Day, FormResponseDayPeriod Period), FormResponseTimeBucket>(buckets.Count);
        var days = new List<DateTime>();
        var daySet = new HashSet<DateTime>();
        foreach (var b in buckets)
        {
            map[(b.DayStart, b.Period)] = b;
            if (daySet.Add(b.DayStart)) days.Add(b.DayStart);
        }

        // Sorting makes columns chronological; the resulting index into days is the category index
        // that Column and the click handler share.
        if (days.Count > 1) days.Sort();
        var categoryLabels = new string[days.Count];
        for (var i = 0; i < days.Count; i++)
            categoryLabels[i] = days[i].ToString("ddd M/d");

        // Three series, one per period; days without a bucket for a period get a zero column.
        var morning = Column(FormResponseDayPeriod.Morning, days, map);
        var afternoon = Column(FormResponseDayPeriod.Afternoon, days, map);
        var evening = Column(FormResponseDayPeriod.Evening, days, map);

        var chart = new CartesianChart
        {
            Series = new ISeries[] { morning, afternoon, evening },
            XAxes = new ICartesianAxis[]
            {
                new Axis
                {
                    Labels = categoryLabels,
                    LabelsPaint = EventChartPalette.AxisLabelPaint(),
                    LabelsRotation = days.Count > 5 ? -15 : 0,
                    TextSize = 11,
                    MinStep = 1,
                    ForceStepToMin = true,
                    SeparatorsPaint = EventChartPalette.SeparatorPaint(),
                },
            },
            YAxes = new ICartesianAxis[]
            {
                new Axis
                {
                    MinLimit = 0,
                    LabelsPaint = EventChartPalette.AxisLabelPaint(),
                    SeparatorsPaint = EventChartPalette.SeparatorPaint(),
                    TextSize = 11,
                    MinStep = 1,
                },
            },
            LegendPosition = LegendPosition.Bottom,
            LegendTextPaint = EventChartPalette.AxisLabelPaint(),
            TooltipPosition = TooltipPosition.Top,
            TooltipBackgroundPaint = EventChartPalette.TooltipFillPaint(),
            TooltipTextPaint = EventChartPalette.TooltipTextPaint(),
            ZoomMode = ZoomAndPanMode.None,
            FindingStrategy = FindingStrategy.ExactMatch,
            AnimationsSpeed = TimeSpan.FromMilliseconds(1),
            Background = System.Windows.Media.Brushes.Transparent,
        };
        Name(chart, automationName);
        // The point index selects the day and series identity selects the period. Zero-filled gaps
        // have no bucket and are ignored, but a bucket present with zero responses still reaches
        // onBucket.
        BindClick(chart, point =>
        {
            var day = point.Index;
            if ((uint)day >= (uint)days.Count) return;
            var period = PeriodOf(point.Context.Series, morning, afternoon, evening);
            if (period == null) return;
            if (map.TryGetValue((days[day], period.Value), out var bucket))
                onBucket(bucket);
        });
        return Host(chart, 240);
    }

    /// <summary>
    /// Produces one value per day in days order, defaulting to 0 where the map has no bucket for
    /// this period.
    /// </summary>
    private static ColumnSeries<int> Column(
        FormResponseDayPeriod period,
        List<DateTime> days,
        Dictionary<(DateTime Day, FormResponseDayPeriod Period), FormResponseTimeBucket> map)
    {
        var values = new int[days.Count];
        for (var i = 0; i < days.Count; i++)
        {
            if (map.TryGetValue((days[i], period), out var bucket))
                values[i] = bucket.ResponseCount;
        }

        // The name is captured by the tooltip formatter, so tooltips read "Morning: 4"-style text
        // using the period label.
        var name = FormResponseTimeBuckets.PeriodLabel(period);
        return new ColumnSeries<int>
        {
            Values = values,
            Name = name,
            Fill = EventChartPalette.PeriodPaint(period),
            Stroke = null,
            MaxBarWidth = 22,
            YToolTipLabelFormatter = p => $"{name}: {p.Coordinate.PrimaryValue:0}",
        };
    }

    /// <summary>
    /// Matches by reference rather than by name, so only the exact three series instances built in
    /// TimeColumns resolve; anything else returns null and the click is dropped.
    /// </summary>
    private static FormResponseDayPeriod? PeriodOf(
        ISeries series,
        ISeries morning,
        ISeries afternoon,
        ISeries evening)
    {
        if (ReferenceEquals(series, morning)) return FormResponseDayPeriod.Morning;
        if (ReferenceEquals(series, afternoon)) return FormResponseDayPeriod.Afternoon;
        if (ReferenceEquals(series, evening)) return FormResponseDayPeriod.Evening;
        return null;
    }

    /// <summary>
    /// Falls back to the raw plotted value when the index has no matching bar.
    /// </summary>
    private static string FormatBar(IReadOnlyList<FormChoiceBar> bars, ChartPoint p)
    {
        var i = p.Index;
        if ((uint)i >= (uint)bars.Count) return p.Coordinate.PrimaryValue.ToString("0");
        var b = bars[i];
        return $"{b.Count} ({b.Percentage:0}%)";
    }

    /// <summary>
    /// Same index lookup as FormatBar, with the label prefixed.
    /// </summary>
    private static string FormatBarTooltip(IReadOnlyList<FormChoiceBar> bars, ChartPoint p)
    {
        var i = p.Index;
        if ((uint)i >= (uint)bars.Count) return p.Coordinate.PrimaryValue.ToString("0");
        var b = bars[i];
        return $"{b.Label}: {b.Count} ({b.Percentage:0}%)";
    }

    /// <summary>
    /// Fixed-height host with an explicit pixel width that tracks its container.
    /// </summary>
    private static FrameworkElement Host(FrameworkElement chart, double height)
    {
        // Height and MinHeight are fixed, so the chart never collapses or grows vertically with
        // its container.
        chart.Height = height;
        chart.MinHeight = height;
        chart.HorizontalAlignment = HorizontalAlignment.Stretch;
        var host = new Grid { Height = height, MinHeight = height, HorizontalAlignment = HorizontalAlignment.Stretch };
        host.Children.Add(chart);
        // Copies the host's width onto the chart as an explicit value and forces a redraw.
        host.SizeChanged += (_, e) =>
        {
            // Widths of 1 px or less, as with an unmeasured or collapsed host, are skipped.
            if (e.NewSize.Width <= 1) return;
            // Changes under half a pixel are ignored so tiny layout jitter does not trigger
            // another resize and redraw.
            if (Math.Abs(chart.Width - e.NewSize.Width) < 0.5) return;
            chart.Width = e.NewSize.Width;
            chart.InvalidateVisual();
        };
        return host;
    }

    private static void Name(FrameworkElement chart, string automationName)
    {
        // Gives the chart an accessible name and a hand cursor to signal that points can be
        // clicked.
        AutomationProperties.SetName(chart, automationName);
        chart.MinHeight = 120;
        chart.Cursor = System.Windows.Input.Cursors.Hand;
    }

    /// <summary>LiveCharts2 uses <see cref="ICommand"/> for press — hit-test then invoke the action.</summary>
    private static void BindClick(IChartView chart, Action<ChartPoint> onPoint)
    {
        // Hit-tests the press position and passes only the first matching point to onPoint; when
        // nothing is under the pointer, nothing is called.
        var command = new PressCommand(args =>
        {
            foreach (var point in chart.GetPointsAt(args.PointerPosition, FindingStrategy.ExactMatch, FindPointFor.PointerDownEvent))
            {
                onPoint(point);
                return;
            }
        });

        // Only PieChart and CartesianChart receive the command; any other IChartView is left
        // without a press handler.
        if (chart is PieChart pie)
            pie.PointerPressedCommand = command;
        else if (chart is CartesianChart cartesian)
            cartesian.PointerPressedCommand = command;
    }

    /// <summary>
    /// Minimal ICommand adapter so a delegate can be assigned to PointerPressedCommand.
    /// </summary>
    private sealed class PressCommand(Action<PointerCommandArgs> execute) : ICommand
    {
        /// <summary>
        /// Executable only for PointerCommandArgs; Execute checks the type again, so other
        /// parameters are ignored.
        /// </summary>
        public bool CanExecute(object? parameter) => parameter is PointerCommandArgs;

        public void Execute(object? parameter)
        {
            if (parameter is PointerCommandArgs args)
                execute(args);
        }

        /// <summary>
        /// Executability never changes, so the event needs no storage and its accessors do nothing.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
