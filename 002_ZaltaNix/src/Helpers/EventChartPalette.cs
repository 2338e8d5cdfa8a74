using System.Windows.Media;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace ZaltaNix.Helpers;

/// <summary>
/// Paints for the event analytics charts. Text, separator and tooltip paints are read from the
/// active theme brushes at call time (see <see cref="ResourceBrush"/>), so a chart built after a
/// theme switch follows it; the category colours are fixed so a choice keeps its colour.
/// </summary>
public static class EventChartPalette
{
    private static readonly SKColor[] Categories =
    [
        new(0x00, 0x78, 0xD4), // blue
        new(0x00, 0x99, 0x88), // teal
        new(0xF7, 0x63, 0x0C), // orange
        new(0x88, 0x64, 0xD8), // purple
        new(0x10, 0x7C, 0x10), // green
        new(0xD1, 0x34, 0x38), // red
        new(0xC1, 0x9C, 0x00), // gold
        new(0x03, 0x83, 0x87), // dark cyan
        new(0xE3, 0x00, 0x8C), // magenta
        new(0x69, 0x79, 0x7E), // slate
    ];

    /// <summary>Fill for the i-th category; the palette repeats after ten entries.</summary>
    public static SolidColorPaint PaintAt(int index)
    {
        // A negative index (never produced by the chart code) is folded back into range.
        var i = ((index % Categories.Length) + Categories.Length) % Categories.Length;
        return new SolidColorPaint(Categories[i]);
    }

    /// <summary>Morning / Afternoon / Evening keep one colour each across every day column.</summary>
    public static SolidColorPaint PeriodPaint(FormResponseDayPeriod period) => period switch
    {
        FormResponseDayPeriod.Morning => new SolidColorPaint(new SKColor(0xC1, 0x9C, 0x00)),
        FormResponseDayPeriod.Afternoon => new SolidColorPaint(new SKColor(0x00, 0x78, 0xD4)),
        _ => new SolidColorPaint(new SKColor(0x88, 0x64, 0xD8)),
    };

    /// <summary>Thin outline in the card colour, so adjacent doughnut slices stay apart.</summary>
    public static SolidColorPaint SliceStroke() =>
        new(Themed("CardBackgroundFillColorDefaultBrush", SKColors.White), 2);

    /// <summary>Data labels drawn on top of a coloured fill.</summary>
    public static SolidColorPaint OnFillLabelPaint() => new(SKColors.White);

    public static SolidColorPaint AxisLabelPaint() =>
        new(Themed("TextFillColorSecondaryBrush", new SKColor(0x60, 0x60, 0x60)));

    public static SolidColorPaint SeparatorPaint() =>
        new(Themed("CardStrokeColorDefaultBrush", new SKColor(0xE0, 0xE0, 0xE0)), 1);

    public static SolidColorPaint TooltipFillPaint() =>
        new(Themed("SolidBackgroundFillColorBaseBrush", new SKColor(0xF3, 0xF3, 0xF3)));

    public static SolidColorPaint TooltipTextPaint() =>
        new(Themed("TextFillColorPrimaryBrush", new SKColor(0x1A, 0x1A, 0x1A)));

    private static SKColor Themed(string key, SKColor fallback) =>
        ResourceBrush.TryGet(key) is SolidColorBrush { Color: var c }
            ? new SKColor(c.R, c.G, c.B, c.A)
            : fallback;
}
