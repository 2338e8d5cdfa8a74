/*
 * Derives the column count, card width and screenshot height from the available width, and splits
 * an item list into rows of a given column count.
 */
using System;
using System.Collections.Generic;

namespace ZaltaNix.ViewModels;

/// <summary>
/// Responsive column layout for the template card grid.
/// </summary>
public static class SendEmailComposeTemplateGridLayout
{
    public const double NarrowBreakpoint = 720;
    public const double CardGap = 16;
    public const double CellPadding = 16;
    public const double MinCardWidth = 220;
    public const double ScreenshotAspect = 2;

    /// <summary>
    /// A width of 720 or more gives 3 columns and anything narrower gives 1; there is no two-column
    /// step.
    /// </summary>
    public static int ColumnsForWidth(double availableWidth)
        => availableWidth >= NarrowBreakpoint ? 3 : 1;

    public static double CardWidthFor(double availableWidth)
    {
        var columns = ColumnsForWidth(availableWidth);
        // A width of 900 gives 900 / 3 - 16 = 284, and a width of 500 gives 500 - 16 = 484.
        var cellWidth = availableWidth / columns - CellPadding;
        // The floor only applies to very narrow widths, such as 200, which gives 184 and is raised
        // to 220.
        return Math.Max(MinCardWidth, cellWidth);
    }

    /// <summary>
    /// Because the aspect is 2, a 284-wide card gets a screenshot 142 high.
    /// </summary>
    public static double ScreenshotHeightFor(double cardWidth) => cardWidth / ScreenshotAspect;

    public static List<List<T>> BuildRows<T>(IReadOnlyList<T> items, int columns)
    {
        ArgumentNullException.ThrowIfNull(items);
        // A column count of zero or less is treated as 1, which avoids an endless loop with a step
        // of zero.
        var cols = Math.Max(1, columns);
        // The capacity is the row count rounded up, so 7 items in 3 columns reserve 3 rows.
        var rows = new List<List<T>>((items.Count + cols - 1) / cols);
        for (var i = 0; i < items.Count; i += cols)
        {
            // The last row can be short, so 7 items in 3 columns give rows of 3, 3 and 1.
            var count = Math.Min(cols, items.Count - i);
            var row = new List<T>(count);
            for (var j = 0; j < count; j++)
            {
                row.Add(items[i + j]);
            }

            rows.Add(row);
        }

        return rows;
    }
}
