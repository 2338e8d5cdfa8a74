using System.Windows;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Controls;

/// <summary>
/// Pure layout math for the Content Library panel, free of any WPF UI instances.
/// </summary>
public static class ContentLibraryLayout
{
    /// <summary>
    /// Heights used for full-width entries until RealizeItems records a measured height for that
    /// index.
    /// </summary>
    public const double SectionHeaderEstimate = 40;
    public const double BandHeadingEstimate = 36;
    public const double BandBottomEstimate = 8;
    /// <summary>
    /// FolderTileGap is not referenced by the layout math below.
    /// </summary>
    public const double FolderTileGap = 12;

    /// <summary>Section headers and folder bands span the full width.</summary>
    public static bool IsFullWidthItem(object item) =>
        item is ContentGridFoldersBand or ContentGridSectionHeader;

    /// <summary>Columns in stretch mode from width and minimum cell width (never below 1).</summary>
    public static int StretchColumnCount(double width, double minCellWidth)
    {
        // NaN, infinite or non-positive widths collapse to a single column so callers never divide
        // by zero.
        if (double.IsNaN(width) || double.IsInfinity(width) || width <= 0)
            return 1;
        // Clamping the divisor to 1 keeps a zero or negative minimum cell width from producing
        // infinite columns; e.g. 1000 / 240 floors to 4.
        return Math.Max(1, (int)Math.Floor(width / Math.Max(minCellWidth, 1)));
    }

    /// <summary>
    /// Stretch geometry: split the width evenly across at least one column,
    /// but cap the cell width at the high end so each item stays reasonably
    /// sized instead of stretching to absurd widths on very wide windows.
    /// </summary>
    public static (int columns, double cellWidth) StretchGrid(double width, double minCellWidth)
    {
        int columns = StretchColumnCount(width, minCellWidth);
        double fullFitWidth = width / columns;
        // The cap is at least 520 but never below the minimum cell width; e.g. width 3000, min 240
        // gives 12 columns of 250, while width 500, min 400 gives 1 column of 500.
        double maxCellWidth = Math.Max(minCellWidth, ContentGridLayout.MaxCellWidth);
        return (columns, Math.Min(fullFitWidth, maxCellWidth));
    }

    public static double StretchCellWidth(double width, double minCellWidth) =>
        StretchGrid(width, minCellWidth).cellWidth;

    /// <summary>Total extent for `count` cards in stretch wrap at the given width.</summary>
    public static double StretchWrapExtent(int count, double width, Size cell)
    {
        if (count <= 0)
            return 0;
        // Column count uses the card's minimum width, matching FillStretchWrap, so extent and slot
        // rows agree.
        int columns = StretchColumnCount(width, cell.Width);
        // For example, 10 cards in 4 columns need 3 rows.
        int rows = (int)Math.Ceiling(count / (double)columns);
        return rows * cell.Height;
    }

    /// <summary>Fill stretch-wrap slots for contiguous photo/video runs.</summary>
    public static void FillStretchWrap(int count, double width, Size cell, Rect[] slots)
    {
        (int columns, double cellW) = StretchGrid(width, cell.Width);
        double cellH = cell.Height;
        // The caller must size slots to at least count entries; extra entries are left untouched.
        for (int g = 0; g < count; g++)
        {
            int col = g % columns;
            int row = g / columns;
            slots[g] = new Rect(col * cellW, row * cellH, cellW, cellH);
        }
    }

    /// <summary>
    /// Estimated height for a full-width panel entry that hasn't been measured
    /// yet (anchors the scrollbar; exact height is reconciled during realize).
    /// </summary>
    public static double EstimateFullWidthHeight(object item, double width)
    {
        if (item is ContentGridSectionHeader)
            return SectionHeaderEstimate;
        if (item is ContentGridFoldersBand band)
        {
            // Assumes each folder tile needs about 192 px and each tile row about 100 px; e.g. 5
            // folders at width 800 give 4 per row, 2 rows and 36 + 200 + 8 = 244.
            const double minTileWidth = 192;
            int perRow = Math.Max(1, (int)Math.Floor(width / minTileWidth));
            int rows = Math.Max(1, (int)Math.Ceiling(band.Folders.Count / (double)perRow));
            return BandHeadingEstimate + rows * 100 + BandBottomEstimate;
        }
        // Any other item falls back to the default grid cell height.
        return ContentGridLayout.GridCellSize.Height;
    }

    /// <summary>
    /// Fills a slot array parallel to the full list of panel entries:
    /// section headers and folder bands span the full width, while runs of
    /// other items pack into <paramref name="card"/>-sized cells that fill
    /// the width (reflow on resize). Returns total height.
    /// </summary>
    public static double FillSlots(System.Collections.IList items, double width, Size card,
        IReadOnlyDictionary<int, double> measuredHeights, Rect[] slots)
    {
        int itemCount = items.Count;
        // An empty list leaves slots untouched and reports zero height.
        if (itemCount == 0)
            return 0;

        (int columns, double cellW) = StretchGrid(width, card.Width);
        double cellH = card.Height;

        double y = 0;
        int col = 0;

        // Ends a partly filled card row so the next full-width entry starts below it; a row that
        // was just completed has col already at 0 and adds nothing.
        void CloseRun()
        {
            if (col > 0)
            {
                y += cellH;
                col = 0;
            }
        }

        for (int i = 0; i < itemCount; i++)
        {
            object item = items[i];

            if (IsFullWidthItem(item))
            {
                CloseRun();

                // Measured heights are keyed by item index, so they are only valid while the item
                // list is unchanged.
                double height = measuredHeights.TryGetValue(i, out double hv)
                    ? hv
                    : EstimateFullWidthHeight(item, width);
                // Negative widths are clamped because Rect rejects a negative size.
                slots[i] = new Rect(0, y, Math.Max(width, 0), height);
                y += height;
            }
            else
            {
                slots[i] = new Rect(col * cellW, y, cellW, cellH);
                col++;
                if (col == columns)
                {
                    col = 0;
                    y += cellH;
                }
            }
        }

        // Accounts for a trailing partial card row in the total height.
        CloseRun();

        return y;
    }

    /// <summary>
    /// True when scrolling from <paramref name="fromOffset"/> to
    /// <paramref name="toOffset"/> changes which slots intersect the viewport.
    /// </summary>
    public static bool OffsetChangesVisibleRange(Rect[] slots, double viewportHeight,
        double fromOffset, double toOffset)
    {
        // A zero or negative viewport is treated as 1 px so the range query still has a span.
        double viewH = Math.Max(viewportHeight, 1);
        (int s0, int e0) = FindVisibleRange(slots, fromOffset, fromOffset + viewH);
        (int s1, int e1) = FindVisibleRange(slots, toOffset, toOffset + viewH);
        return s0 != s1 || e0 != e1;
    }

    /// <summary>
    /// Returns inclusive item indexes for slots intersecting [startY, endY].
    /// An empty slot array yields (0, -1).
    /// </summary>
    public static (int Start, int End) FindVisibleRange(Rect[] slots, double startY, double endY)
    {
        if (slots.Length == 0)
            return (0, -1);

        // Both searches assume slot tops and bottoms are non-decreasing by index, which FillSlots
        // guarantees.
        int start = LowerBoundBottom(slots, startY);
        int end = UpperBoundTop(slots, endY);
        // When nothing intersects, a single index is returned rather than an empty range, so at
        // least one item is realized.
        if (start > end)
            return (start, start);

        return (start, end);
    }

    /// <summary>
    /// Smallest index whose bottom reaches startY; if none does, the last index.
    /// </summary>
    private static int LowerBoundBottom(Rect[] slots, double startY)
    {
        int lo = 0;
        int hi = slots.Length - 1;
        int ans = slots.Length - 1;
        while (lo <= hi)
        {
            int mid = lo + (hi - lo) / 2;
            if (slots[mid].Bottom >= startY)
            {
                ans = mid;
                hi = mid - 1;
            }
            else
            {
                lo = mid + 1;
            }
        }
        return ans;
    }

    /// <summary>
    /// Largest index whose top is at or above endY; if none is, index 0.
    /// </summary>
    private static int UpperBoundTop(Rect[] slots, double endY)
    {
        int lo = 0;
        int hi = slots.Length - 1;
        int ans = 0;
        while (lo <= hi)
        {
            int mid = lo + (hi - lo) / 2;
            if (slots[mid].Top <= endY)
            {
                ans = mid;
                lo = mid + 1;
            }
            else
            {
                hi = mid - 1;
            }
        }
        return ans;
    }
}
