// Stand-in for WPF-UI (not served by NuGet here): base of virtualizing panels that scroll themselves. Each measure
// asks the panel for its extent and for the range of items to realize, creates containers for that range and
// removes (or recycles) the others.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Wpf.Ui.Controls;

/// <summary>Inclusive range of item indexes; an end below the start is empty.</summary>
public readonly struct ItemRange
{
    public ItemRange(int startIndex, int endIndex)
    {
        StartIndex = startIndex;
        EndIndex = endIndex;
    }

    public int StartIndex { get; }

    public int EndIndex { get; }

    public bool Contains(int itemIndex) => itemIndex >= StartIndex && itemIndex <= EndIndex;
}

public abstract class VirtualizingPanelBase : VirtualizingPanel, IScrollInfo
{
    /// <summary>Pixels per scroll line and per mouse-wheel notch when the items control scrolls by pixel.</summary>
    private const double ScrollLineDelta = 16;
    private const double MouseWheelDelta = 48;

    public static readonly DependencyProperty MouseWheelDeltaItemProperty = DependencyProperty.Register(
        nameof(MouseWheelDeltaItem), typeof(int), typeof(VirtualizingPanelBase), new FrameworkPropertyMetadata(3));

    private Point _offset;

    public ScrollViewer? ScrollOwner { get; set; }

    public bool CanVerticallyScroll { get; set; }

    public bool CanHorizontallyScroll { get; set; }

    /// <summary>Items per mouse-wheel notch when the items control scrolls by item.</summary>
    public int MouseWheelDeltaItem
    {
        get => (int)GetValue(MouseWheelDeltaItemProperty);
        set => SetValue(MouseWheelDeltaItemProperty, value);
    }

    public double ExtentWidth => Extent.Width;

    public double ExtentHeight => Extent.Height;

    public double ViewportWidth => Viewport.Width;

    public double ViewportHeight => Viewport.Height;

    public double HorizontalOffset => _offset.X;

    public double VerticalOffset => _offset.Y;

    private Size Extent { get; set; }

    protected Size Viewport { get; private set; }

    private ItemRange ItemRange { get; set; }

    protected VirtualizationCacheLength CacheLength { get; private set; }

    protected VirtualizationCacheLengthUnit CacheLengthUnit { get; private set; }

    private ItemsControl? ItemsControl => ItemsControl.GetItemsOwner(this);

    protected bool IsVirtualizing => ItemsControl is not { } owner || GetIsVirtualizing(owner);

    protected ReadOnlyCollection<object> Items => Generator.Items;

    private ItemContainerGenerator Generator
    {
        get
        {
            // The generator is only created once the children collection has been read.
            _ = InternalChildren;
            return (ItemContainerGenerator)ItemContainerGenerator;
        }
    }

    private bool ScrollsByPixel => ItemsControl is not { } owner || GetScrollUnit(owner) == ScrollUnit.Pixel;

    protected abstract Size CalculateExtent(Size availableSize);

    protected abstract ItemRange UpdateItemRange();

    protected abstract double GetLineUpScrollAmount();

    protected abstract double GetLineDownScrollAmount();

    protected abstract double GetLineLeftScrollAmount();

    protected abstract double GetLineRightScrollAmount();

    protected abstract double GetMouseWheelUpScrollAmount();

    protected abstract double GetMouseWheelDownScrollAmount();

    protected abstract double GetMouseWheelLeftScrollAmount();

    protected abstract double GetMouseWheelRightScrollAmount();

    protected abstract double GetPageUpScrollAmount();

    protected abstract double GetPageDownScrollAmount();

    protected abstract double GetPageLeftScrollAmount();

    protected abstract double GetPageRightScrollAmount();

    protected override Size MeasureOverride(Size availableSize)
    {
        var extent = CalculateExtent(availableSize);
        var desired = new Size(Math.Min(availableSize.Width, extent.Width), Math.Min(availableSize.Height, extent.Height));
        UpdateScrollInfo(desired, extent);

        if (ItemsControl is { } owner)
        {
            CacheLength = GetCacheLength(owner);
            CacheLengthUnit = GetCacheLengthUnit(owner);
        }

        ItemRange = UpdateItemRange();
        RealizeItems();
        VirtualizeItems();
        return desired;
    }

    /// <summary>Creates and adds the containers of <see cref="ItemRange"/> that are not children yet.</summary>
    protected virtual void RealizeItems()
    {
        if (ItemRange.EndIndex < ItemRange.StartIndex)
            return;

        IItemContainerGenerator generator = Generator;
        var start = generator.GeneratorPositionFromIndex(ItemRange.StartIndex);
        var childIndex = start.Offset == 0 ? start.Index : start.Index + 1;
        using (generator.StartAt(start, GeneratorDirection.Forward, true))
        {
            for (var i = ItemRange.StartIndex; i <= ItemRange.EndIndex; i++, childIndex++)
            {
                var child = (UIElement)generator.GenerateNext(out var newlyRealized);
                if (!newlyRealized && InternalChildren.Contains(child))
                    continue;
                if (childIndex >= InternalChildren.Count)
                    AddInternalChild(child);
                else
                    InsertInternalChild(childIndex, child);
                generator.PrepareItemContainer(child);
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
        }
    }

    /// <summary>Removes the children outside <see cref="ItemRange"/>, recycling them when the owner recycles.</summary>
    private void VirtualizeItems()
    {
        var generator = (IRecyclingItemContainerGenerator)Generator;
        var recycle = ItemsControl is { } owner && GetVirtualizationMode(owner) == VirtualizationMode.Recycling;
        for (var childIndex = InternalChildren.Count - 1; childIndex >= 0; childIndex--)
        {
            var position = new GeneratorPosition(childIndex, 0);
            var itemIndex = generator.IndexFromGeneratorPosition(position);
            if (itemIndex == -1 || ItemRange.Contains(itemIndex))
                continue;
            if (recycle)
                generator.Recycle(position, 1);
            else
                generator.Remove(position, 1);
            RemoveInternalChildRange(childIndex, 1);
        }
    }

    protected int GetItemIndexFromChildIndex(int childIndex) =>
        ((IItemContainerGenerator)Generator).IndexFromGeneratorPosition(new GeneratorPosition(childIndex, 0));

    protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Remove:
            case NotifyCollectionChangedAction.Replace:
                RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                break;
            case NotifyCollectionChangedAction.Move:
                RemoveInternalChildRange(args.OldPosition.Index, args.ItemUICount);
                break;
        }
    }

    public void SetVerticalOffset(double offset)
    {
        if (offset < 0 || Viewport.Height >= Extent.Height)
            offset = 0;
        else if (offset + Viewport.Height >= Extent.Height)
            offset = Extent.Height - Viewport.Height;
        _offset = new Point(_offset.X, offset);
        ScrollOwner?.InvalidateScrollInfo();
        InvalidateMeasure();
    }

    public void SetHorizontalOffset(double offset)
    {
        if (offset < 0 || Viewport.Width >= Extent.Width)
            offset = 0;
        else if (offset + Viewport.Width >= Extent.Width)
            offset = Extent.Width - Viewport.Width;
        _offset = new Point(offset, _offset.Y);
        ScrollOwner?.InvalidateScrollInfo();
        InvalidateMeasure();
    }

    public void LineUp() => ScrollVertical(ScrollsByPixel ? -ScrollLineDelta : GetLineUpScrollAmount());

    public void LineDown() => ScrollVertical(ScrollsByPixel ? ScrollLineDelta : GetLineDownScrollAmount());

    public void LineLeft() => ScrollHorizontal(ScrollsByPixel ? -ScrollLineDelta : GetLineLeftScrollAmount());

    public void LineRight() => ScrollHorizontal(ScrollsByPixel ? ScrollLineDelta : GetLineRightScrollAmount());

    public void MouseWheelUp() => ScrollVertical(ScrollsByPixel ? -MouseWheelDelta : GetMouseWheelUpScrollAmount());

    public void MouseWheelDown() => ScrollVertical(ScrollsByPixel ? MouseWheelDelta : GetMouseWheelDownScrollAmount());

    public void MouseWheelLeft() => ScrollHorizontal(ScrollsByPixel ? -MouseWheelDelta : GetMouseWheelLeftScrollAmount());

    public void MouseWheelRight() => ScrollHorizontal(ScrollsByPixel ? MouseWheelDelta : GetMouseWheelRightScrollAmount());

    public void PageUp() => ScrollVertical(ScrollsByPixel ? -ViewportHeight : GetPageUpScrollAmount());

    public void PageDown() => ScrollVertical(ScrollsByPixel ? ViewportHeight : GetPageDownScrollAmount());

    public void PageLeft() => ScrollHorizontal(ScrollsByPixel ? -ViewportWidth : GetPageLeftScrollAmount());

    public void PageRight() => ScrollHorizontal(ScrollsByPixel ? ViewportWidth : GetPageRightScrollAmount());

    /// <summary>Scrolls so that <paramref name="rectangle"/> of <paramref name="visual"/> is in the viewport.</summary>
    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        var position = visual.TransformToAncestor(this).Transform(new Point(0, 0));
        var top = position.Y + _offset.Y;
        var left = position.X + _offset.X;
        if (top < _offset.Y)
            SetVerticalOffset(top);
        else if (top + rectangle.Height > _offset.Y + Viewport.Height)
            SetVerticalOffset(top + rectangle.Height - Viewport.Height);
        if (left < _offset.X)
            SetHorizontalOffset(left);
        else if (left + rectangle.Width > _offset.X + Viewport.Width)
            SetHorizontalOffset(left + rectangle.Width - Viewport.Width);
        return new Rect(0, 0, Math.Min(rectangle.Width, Viewport.Width), Math.Min(rectangle.Height, Viewport.Height));
    }

    private void UpdateScrollInfo(Size viewport, Size extent)
    {
        var changed = extent != Extent || viewport != Viewport;
        Extent = extent;
        Viewport = viewport;

        // Keep the offset inside the extent when the extent shrinks below it.
        if (Viewport.Height != 0 && _offset.Y != 0 && _offset.Y + Viewport.Height >= Extent.Height)
        {
            _offset = new Point(_offset.X, Math.Max(0, Extent.Height - Viewport.Height));
            changed = true;
        }
        if (Viewport.Width != 0 && _offset.X != 0 && _offset.X + Viewport.Width >= Extent.Width)
        {
            _offset = new Point(Math.Max(0, Extent.Width - Viewport.Width), _offset.Y);
            changed = true;
        }
        if (changed)
            ScrollOwner?.InvalidateScrollInfo();
    }

    private void ScrollVertical(double amount) => SetVerticalOffset(VerticalOffset + amount);

    private void ScrollHorizontal(double amount) => SetHorizontalOffset(HorizontalOffset + amount);
}
