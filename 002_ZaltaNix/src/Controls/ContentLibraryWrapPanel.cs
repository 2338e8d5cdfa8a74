/*
 * A vertically scrolling, virtualizing wrap panel that keeps one layout rectangle per item in
 * _slots, computed by ContentLibraryLayout.FillSlots from the current width, CardSize and any
 * full-width heights measured so far. CalculateExtent rebuilds the slots for the width and reports
 * their total height as the extent. UpdateItemRange binary-searches the slots against the viewport
 * plus cache to choose which items to realize, and ArrangeOverride places each realized child at
 * its slot shifted by the scroll offset. RealizeItems measures full-width children and, when a
 * height changes, rebuilds the slots and asks for a new measure, so estimated heights are replaced
 * by real ones.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Wpf.Ui.Controls;
using ZaltaNix.ViewModels;
using static ZaltaNix.Controls.ContentLibraryLayout;

namespace ZaltaNix.Controls;

/// <summary>
/// Home Content Library panel: vertically virtualizing wrap layout.
/// Full-width entries use model-based height estimates until their realized
/// containers have been measured.
/// </summary>
public sealed class ContentLibraryWrapPanel : VirtualizingPanelBase
{
    /// <summary>
    /// Changing the card size marks the panel for a new measure pass; the default is
    /// ContentGridLayout.GridCellSize.
    /// </summary>
    public static readonly DependencyProperty CardSizeProperty =
        DependencyProperty.Register(nameof(CardSize), typeof(Size), typeof(ContentLibraryWrapPanel),
            new FrameworkPropertyMetadata(ContentGridLayout.GridCellSize, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public Size CardSize
    {
        get => (Size)GetValue(CardSizeProperty);
        set => SetValue(CardSizeProperty, value);
    }

    /// <summary>
    /// Parallel to Items: slot i is item i's rectangle in panel coordinates, before the scroll
    /// offset is subtracted; a length that differs from Items.Count means the slots are stale.
    /// </summary>
    private Rect[] _slots = Array.Empty<Rect>();
    private double _extentHeight;
    /// <summary>
    /// Width used by the last RebuildSlots, reused when the offered width is infinite.
    /// </summary>
    private double _lastWidth;
    /// <summary>
    /// Measured heights of full-width items keyed by item index; FillSlots prefers these over its
    /// estimates.
    /// </summary>
    private readonly Dictionary<int, double> _measuredHeights = new();
    private bool _remeasuring;

    /// <summary>
    /// Measured heights are keyed by index and indexes shift when items change, so both the heights
    /// and the slots are dropped.
    /// </summary>
    protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
    {
        _measuredHeights.Clear();
        _slots = Array.Empty<Rect>();
        base.OnItemsChanged(sender, args);
    }

    public ContentLibraryWrapPanel()
    {
        CanVerticallyScroll = true;
        CanHorizontallyScroll = false;
    }

    /// <summary>
    /// Inside a scroll viewer the offered size can be infinite; the viewport size (when above 1) or
    /// the last width is used instead, so the layout wraps at a real width. Example: infinite width
    /// with ViewportWidth 800 measures at 800.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        CanVerticallyScroll = true;
        CanHorizontallyScroll = false;
        if (ScrollOwner != null)
        {
            double w = double.IsInfinity(availableSize.Width)
                ? (ScrollOwner.ViewportWidth > 1 ? ScrollOwner.ViewportWidth : _lastWidth)
                : availableSize.Width;
            double h = double.IsInfinity(availableSize.Height)
                ? (ScrollOwner.ViewportHeight > 1 ? ScrollOwner.ViewportHeight : availableSize.Height)
                : availableSize.Height;
            // Only finite sizes above 1 replace the offered size; otherwise it passes through
            // unchanged.
            if (w > 1 && !double.IsInfinity(w))
                availableSize = new Size(w, availableSize.Height);
            if (h > 1 && !double.IsInfinity(h))
                availableSize = new Size(availableSize.Width, h);
        }
        return base.MeasureOverride(availableSize);
    }

    /// <summary>
    /// Slots are rebuilt on every extent calculation, so the rows reflow when the width changes.
    /// </summary>
    protected override Size CalculateExtent(Size availableSize)
    {
        double width = double.IsInfinity(availableSize.Width) ? _lastWidth : availableSize.Width;
        if (width <= 0)
            width = Viewport.Width;
        RebuildSlots(width);
        return new Size(Math.Max(width, 0), _extentHeight);
    }

    /// <summary>
    /// The range is inclusive; (0, -1) means no items.
    /// </summary>
    protected override ItemRange UpdateItemRange()
    {
        if (Items.Count == 0)
            return new ItemRange(0, -1);

        if (!IsVirtualizing)
            return new ItemRange(0, Items.Count - 1);

        // Slots can be empty or stale after an items change, so they are rebuilt before searching.
        if (_slots.Length != Items.Count)
            RebuildSlots(_lastWidth > 0 ? _lastWidth : Viewport.Width);

        double startY = Math.Max(0, VerticalOffset);
        double endY = startY + Math.Max(Viewport.Height, 1);

        // Pixel cache widens the search window. Example: offset 500, viewport 600, cache 300 each
        // side searches 200 to 1400.
        if (CacheLengthUnit == VirtualizationCacheLengthUnit.Pixel)
        {
            startY = Math.Max(0, startY - CacheLength.CacheBeforeViewport);
            endY += CacheLength.CacheAfterViewport;
        }

        (int first, int last) = FindVisibleRange(_slots, startY, endY);
        // Page and Item cache units count items, so they widen the found index range instead.
        // Example: visible 10..19 (span 10) with one page each side gives 0..29, clamped to the
        // item count.
        if (CacheLengthUnit == VirtualizationCacheLengthUnit.Page)
        {
            int span = Math.Max(last - first + 1, 1);
            first = Math.Max(0, first - (int)CacheLength.CacheBeforeViewport * span);
            last = Math.Min(Items.Count - 1, last + (int)CacheLength.CacheAfterViewport * span);
        }
        else if (CacheLengthUnit == VirtualizationCacheLengthUnit.Item)
        {
            first = Math.Max(0, first - (int)CacheLength.CacheBeforeViewport);
            last = Math.Min(Items.Count - 1, last + (int)CacheLength.CacheAfterViewport);
        }

        return new ItemRange(first, last);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        if (_slots.Length != Items.Count)
            RebuildSlots(finalSize.Width);

        double ox = HorizontalOffset;
        double oy = VerticalOffset;
        for (int c = 0; c < InternalChildren.Count; c++)
        {
            UIElement child = InternalChildren[c];
            // Children whose item index has no slot are arranged at an empty rectangle.
            int itemIndex = GetItemIndexFromChildIndex(c);
            if (itemIndex < 0 || itemIndex >= _slots.Length)
            {
                child.Arrange(new Rect(0, 0, 0, 0));
                continue;
            }
            Rect slot = _slots[itemIndex];
            // Slots are in panel coordinates, so the scroll offsets are subtracted to place the
            // child in view.
            child.Arrange(new Rect(slot.X - ox, slot.Y - oy, slot.Width, slot.Height));
        }
        return finalSize;
    }

    protected override void RealizeItems()
    {
        // Full-width children are measured at the panel width with unbounded height to learn their
        // real height; cards are measured at CardSize.
        base.RealizeItems();
        double width = _lastWidth > 0 ? _lastWidth : Viewport.Width;
        if (width <= 0)
            return;

        Size cardSize = CardSize;
        bool heightsChanged = false;
        for (int c = 0; c < InternalChildren.Count; c++)
        {
            UIElement child = InternalChildren[c];
            int itemIndex = GetItemIndexFromChildIndex(c);
            if (itemIndex < 0 || itemIndex >= Items.Count)
                continue;
            if (IsFullWidthItem(Items[itemIndex]))
            {
                child.Measure(new Size(width, double.PositiveInfinity));
                double h = Math.Max(child.DesiredSize.Height, 1);
                // A change of 1 px or less is ignored, so small rounding differences do not start
                // another rebuild.
                if (!_measuredHeights.TryGetValue(itemIndex, out double prev) || Math.Abs(prev - h) > 1)
                {
                    _measuredHeights[itemIndex] = h;
                    heightsChanged = true;
                }
            }
            else
            {
                child.Measure(cardSize);
            }
        }

        // The flag blocks a nested rebuild while one is in progress; the new measure lets the
        // extent and arrangement pick up the new heights.
        if (heightsChanged && !_remeasuring)
        {
            _remeasuring = true;
            try
            {
                RebuildSlots(width);
                InvalidateMeasure();
            }
            finally
            {
                _remeasuring = false;
            }
        }
    }

    /// <summary>
    /// The array is reused when the count matches; FillSlots overwrites every entry and returns the
    /// total height used as the extent.
    /// </summary>
    private void RebuildSlots(double width)
    {
        _lastWidth = width;
        int count = Items.Count;
        if (count == 0)
        {
            _slots = Array.Empty<Rect>();
            _extentHeight = 0;
            return;
        }

        if (_slots.Length != count)
            _slots = new Rect[count];

        _extentHeight = FillSlots(Items, width, CardSize, _measuredHeights, _slots);
    }

    /// <summary>
    /// One line is one card height, capped at the viewport height (at least 1). Example: card 240,
    /// viewport 180 scrolls 180.
    /// </summary>
    protected override double GetLineUpScrollAmount() =>
        -Math.Min(CardSize.Height, Math.Max(Viewport.Height, 1));

    protected override double GetLineDownScrollAmount() =>
        Math.Min(CardSize.Height, Math.Max(Viewport.Height, 1));

    /// <summary>
    /// The panel never scrolls horizontally, so every horizontal amount is zero.
    /// </summary>
    protected override double GetLineLeftScrollAmount() => 0;

    protected override double GetLineRightScrollAmount() => 0;

    /// <summary>
    /// The wheel moves MouseWheelDeltaItem card heights, capped at one viewport.
    /// </summary>
    protected override double GetMouseWheelUpScrollAmount() =>
        -Math.Min(CardSize.Height * MouseWheelDeltaItem, Math.Max(Viewport.Height, 1));

    protected override double GetMouseWheelDownScrollAmount() =>
        Math.Min(CardSize.Height * MouseWheelDeltaItem, Math.Max(Viewport.Height, 1));

    protected override double GetMouseWheelLeftScrollAmount() => 0;

    protected override double GetMouseWheelRightScrollAmount() => 0;

    protected override double GetPageUpScrollAmount() => -Math.Max(Viewport.Height, 1);

    protected override double GetPageDownScrollAmount() => Math.Max(Viewport.Height, 1);

    protected override double GetPageLeftScrollAmount() => 0;

    protected override double GetPageRightScrollAmount() => 0;
}
