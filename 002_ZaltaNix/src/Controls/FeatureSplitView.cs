/*
 * Lays out a list pane and a detail pane side by side with a draggable splitter between them, and
 * shows an empty-state panel whenever no detail page is present. The list comes from ListPane
 * through a bound ContentPresenter. Detail pages go into a Frame that keeps its own journal:
 * ShowDetail replaces the page and clears the back history, PushDetail keeps it so TryGoBack can
 * return, and ClearDetail or ShowEmpty go back to the empty panel. The Frame's Navigated handler
 * finishes this work later, using two flags set beforehand. MeasureOverride swaps an unbounded
 * height for a remembered viewport height.
 */
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ZaltaNix.Helpers.Logging;
using Wpf.Ui.Controls;

namespace ZaltaNix.Controls;

/// <summary>
/// Content written as a child element in XAML is assigned to ListPane.
/// </summary>
[ContentProperty(nameof(ListPane))]
public sealed class FeatureSplitView : Grid
{
    public static readonly DependencyProperty ListPaneProperty = DependencyProperty.Register(
        nameof(ListPane), typeof(object), typeof(FeatureSplitView));

    /// <summary>
    /// The three empty-state properties are bound into the empty panel in the constructor, so
    /// changing them updates the panel right away.
    /// </summary>
    public static readonly DependencyProperty EmptyTitleProperty = DependencyProperty.Register(
        nameof(EmptyTitle), typeof(string), typeof(FeatureSplitView),
        new PropertyMetadata("Select an item"));

    public static readonly DependencyProperty EmptyMessageProperty = DependencyProperty.Register(
        nameof(EmptyMessage), typeof(string), typeof(FeatureSplitView),
        new PropertyMetadata("Choose an item from the list."));

    public static readonly DependencyProperty EmptySymbolProperty = DependencyProperty.Register(
        nameof(EmptySymbol), typeof(SymbolRegular), typeof(FeatureSplitView),
        new PropertyMetadata(SymbolRegular.Building24));

    /// <summary>List column width.</summary>
    public static readonly DependencyProperty ListColumnWidthProperty = DependencyProperty.Register(
        nameof(ListColumnWidth), typeof(double), typeof(FeatureSplitView),
        new PropertyMetadata(360.0, OnListColumnMetricsChanged));

    /// <summary>
    /// Both column properties share one callback, which acts only after Loaded; values set before
    /// that are applied by the Loaded handler.
    /// </summary>
    public static readonly DependencyProperty ListMinWidthProperty = DependencyProperty.Register(
        nameof(ListMinWidth), typeof(double), typeof(FeatureSplitView),
        new PropertyMetadata(360.0, OnListColumnMetricsChanged));

    private readonly ColumnDefinition _listColumnDef;
    private readonly Frame _detailFrame;
    private readonly EmptyStatePanel _emptyDetail;
    private Page? _currentDetail;
    /// <summary>
    /// Set when a content change will journal the page it replaces. The Navigated handler clears
    /// the flag and empties the back stack.
    /// </summary>
    private bool _drainAfterNavigation;
    /// <summary>
    /// Set only by TryGoBack, so that the Navigated handler reads back the page it lands on.
    /// </summary>
    private bool _syncAfterNavigation;
    /// <summary>
    /// Cleared before it is invoked, so each callback runs at most once.
    /// </summary>
    private Action<Page?>? _afterBack;
    /// <summary>
    /// Last positive height seen from SizeChanged or from a finite measure constraint. It stays 0
    /// until the first one arrives.
    /// </summary>
    private double _pinnedViewportHeight;

    public object ListPane
    {
        get => GetValue(ListPaneProperty);
        set => SetValue(ListPaneProperty, value);
    }

    public string EmptyTitle
    {
        get => (string)GetValue(EmptyTitleProperty);
        set => SetValue(EmptyTitleProperty, value);
    }

    public string EmptyMessage
    {
        get => (string)GetValue(EmptyMessageProperty);
        set => SetValue(EmptyMessageProperty, value);
    }

    public SymbolRegular EmptySymbol
    {
        get => (SymbolRegular)GetValue(EmptySymbolProperty);
        set => SetValue(EmptySymbolProperty, value);
    }

    public double ListColumnWidth
    {
        get => (double)GetValue(ListColumnWidthProperty);
        set => SetValue(ListColumnWidthProperty, value);
    }

    public double ListMinWidth
    {
        get => (double)GetValue(ListMinWidthProperty);
        set => SetValue(ListMinWidthProperty, value);
    }

    /// <summary>
    /// Updated as soon as a page is requested, before the Frame's navigation completes. After a
    /// back navigation it is updated only in the Navigated handler.
    /// </summary>
    public Page? CurrentDetail => _currentDetail;
    public bool HasDetail => _currentDetail != null;

    /// <summary>
    /// False once ShowDetail's navigation has finished. After PushDetail, the earlier page is the
    /// back entry.
    /// </summary>
    public bool CanGoBack => _detailFrame.CanGoBack;

    public Visibility EmptyDetailVisibility => _emptyDetail.Visibility;

    public FeatureSplitView()
    {
        AutomationProperties.SetAutomationId(this, "FeatureSplitViewRoot");
        AutomationProperties.SetName(this, "Feature split");

        ClipToBounds = true;

        MinHeight = 0;
        ScrollViewer.SetCanContentScroll(this, false);

        // Parent panels often pass an unbounded height; pin to last real viewport height
        // instead of measuring content (which makes splitter resize appear broken).
        RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), MinHeight = 0 });

        // WPF.UI LeftRightPaneTemplate pattern: GridSplitter in its own column between panes.
        _listColumnDef = new ColumnDefinition { Width = new GridLength(360), MinWidth = 360 };
        // Column indexes used below: 0 is the list, 1 is the splitter, 2 is the detail pane. The
        // 360 values here are replaced by the metric properties on Loaded.
        ColumnDefinitions.Add(_listColumnDef);
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 240 });

        var listHost = CreateColumnBorder("FeatureSplitListColumn", "Feature list");
        listHost.Margin = new Thickness(8, 8, 0, 8);
        listHost.ClipToBounds = true;

        var listPresenter = new ContentPresenter
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        // The binding's Source is the control itself, so ListPane changes reach the presenter
        // whatever the DataContext is.
        listPresenter.SetBinding(ContentPresenter.ContentProperty,
            new System.Windows.Data.Binding(nameof(ListPane)) { Source = this });
        listHost.Child = listPresenter;
        SetColumn(listHost, 0);
        Children.Add(listHost);

        // In its own column with Stretch alignment, the splitter resizes columns 0 and 2. With
        // ShowsPreview off, the columns move live while dragging.
        var splitter = new GridSplitter
        {
            Width = 8,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Background = Brushes.Transparent,
            ShowsPreview = false,
        };
        AutomationProperties.SetAutomationId(splitter, "FeatureSplitSplitter");
        AutomationProperties.SetName(splitter, "Resize list column");
        SetColumn(splitter, 1);
        Children.Add(splitter);

        var detailHost = CreateColumnBorder("FeatureSplitDetailColumn", "Feature detail");
        detailHost.Margin = new Thickness(0, 8, 8, 8);

        var detailStack = new Grid();

        // With OwnsJournal, the back stack belongs to this Frame alone, so draining it does not
        // touch any outer navigation history.
        _detailFrame = new Frame
        {
            NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden,
            JournalOwnership = System.Windows.Navigation.JournalOwnership.OwnsJournal
        };

        _emptyDetail = new EmptyStatePanel
        {
            Margin = new Thickness(32)
        };
        _emptyDetail.SetBinding(EmptyStatePanel.TitleProperty,
            new System.Windows.Data.Binding(nameof(EmptyTitle)) { Source = this });
        _emptyDetail.SetBinding(EmptyStatePanel.MessageProperty,
            new System.Windows.Data.Binding(nameof(EmptyMessage)) { Source = this });
        _emptyDetail.SetBinding(EmptyStatePanel.SymbolProperty,
            new System.Windows.Data.Binding(nameof(EmptySymbol)) { Source = this });
        AutomationProperties.SetAutomationId(_emptyDetail, "FeatureSplitEmptyDetail");
        AutomationProperties.SetName(_emptyDetail, "Empty detail");

        // Both children share one cell, and the empty panel is added second so it draws over the
        // Frame while visible.
        detailStack.Children.Add(_detailFrame);
        detailStack.Children.Add(_emptyDetail);
        detailHost.Child = detailStack;

        SetColumn(detailHost, 2);
        Children.Add(detailHost);

        // The drain runs before the sync, so a drain that a back navigation leaves pending also
        // happens.
        _detailFrame.Navigated += (_, e) =>
        {
            if (_drainAfterNavigation)
            {
                _drainAfterNavigation = false;
                DrainJournal();
            }
            if (_syncAfterNavigation)
            {
                _syncAfterNavigation = false;
                _currentDetail = e.Content as Page;
                _emptyDetail.Visibility = _currentDetail is null ? Visibility.Visible : Visibility.Collapsed;
                // The callback is copied and the field cleared before invoking, so the callback
                // can call TryGoBack again without its new callback being erased.
                var afterBack = _afterBack;
                _afterBack = null;
                afterBack?.Invoke(_currentDetail);
            }
        };

        Loaded += (_, _) => ApplyListColumnMetrics();
        SizeChanged += (_, e) =>
        {
            // Zero heights, such as from a collapsed layout, are ignored so they cannot overwrite
            // a good pinned height.
            if (e.NewSize.Height > 0)
                _pinnedViewportHeight = e.NewSize.Height;
        };
    }

    /// <summary>
    /// For example, inside a vertical StackPanel the height constraint is infinity. The first
    /// measure resolves a height from the ancestors, and later ones reuse the pinned value. A
    /// finite positive constraint replaces the pinned value, while a zero constraint passes through
    /// unchanged.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        if (double.IsInfinity(constraint.Height))
        {
            if (_pinnedViewportHeight <= 0)
                _pinnedViewportHeight = ResolveViewportHeight();
            constraint = new Size(constraint.Width, _pinnedViewportHeight);
        }
        else if (constraint.Height > 0)
        {
            _pinnedViewportHeight = constraint.Height;
        }

        return base.MeasureOverride(constraint);
    }

    /// <summary>
    /// Returns the ActualHeight of the nearest visual ancestor with a finite positive height,
    /// floored at 200, so 150 gives 200 and 700 gives 700. Failing that it uses the window height
    /// minus 120, also floored at 200, and then 600.
    /// </summary>
    private double ResolveViewportHeight()
    {
        for (var ancestor = VisualTreeHelper.GetParent(this); ancestor is not null; ancestor = VisualTreeHelper.GetParent(ancestor))
        {
            if (ancestor is not FrameworkElement fe || fe.ActualHeight <= 0 || double.IsInfinity(fe.ActualHeight))
                continue;
            return Math.Max(200, fe.ActualHeight);
        }

        var window = Window.GetWindow(this);
        if (window is { ActualHeight: > 0 })
            return Math.Max(200, window.ActualHeight - 120);

        return 600;
    }

    /// <summary>
    /// Replaces the detail and empties the back journal once the navigation completes, so CanGoBack
    /// is then false and TryGoBack returns false.
    /// </summary>
    public void ShowDetail(Page page, string? detail = null)
    {
        ArgumentNullException.ThrowIfNull(page);
        // Existing back entries are removed now. The entry for the page being replaced appears
        // only after the navigation completes, which is why the flag is also set.
        DrainJournal();
        _drainAfterNavigation = true;
        _currentDetail = page;
        _emptyDetail.Visibility = Visibility.Collapsed;
        NavigationLog.To(page.GetType(), detail);
        _detailFrame.Content = page;
    }

    public void PushDetail(Page page, string? detail = null)
    {
        ArgumentNullException.ThrowIfNull(page);
        // No drain happens here, so the previous page stays as a back entry that TryGoBack can
        // return to.
        _currentDetail = page;
        _emptyDetail.Visibility = Visibility.Collapsed;
        NavigationLog.To(page.GetType(), detail);

        // The Frame's NavigationService is used when present. Otherwise the call falls back to
        // Frame.Navigate.
        var navigationService = _detailFrame.NavigationService;
        if (navigationService is not null)
            navigationService.Navigate(page);
        else
            _detailFrame.Navigate(page);
    }

    /// <param name="afterBack">Runs with the page shown once the back navigation completes.</param>
    public bool TryGoBack(Action<Page?>? afterBack = null)
    {
        // Returns false without setting either flag or keeping afterBack, so a call with nothing
        // to go back to leaves no pending state.
        if (!_detailFrame.CanGoBack)
            return false;

        // Content is read once the back navigation completes; if the journal entry holds no Page,
        // the empty panel is shown again.
        _syncAfterNavigation = true;
        _afterBack = afterBack;
        _detailFrame.GoBack();
        return true;
    }

    public void ClearDetail()
    {
        DrainJournal();
        // Clearing navigates too, journaling the old page; drained once that completes. With no
        // content there is no navigation, so no flag is left behind.
        _drainAfterNavigation = _detailFrame.Content is not null;
        _currentDetail = null;
        _detailFrame.Content = null;
        _emptyDetail.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Drops any back-journal entries hanging off the detail frame so earlier pages are not
    /// kept alive in the Frame's journal.
    /// </summary>
    private void DrainJournal()
    {
        while (_detailFrame.CanGoBack)
            _detailFrame.RemoveBackEntry();
    }

    public void ShowEmpty(string title, string message)
    {
        // The title and message are set before clearing, so the bound empty panel already shows
        // the new text when it becomes visible.
        EmptyTitle = title;
        EmptyMessage = message;
        ClearDetail();
    }

    private void ApplyListColumnMetrics()
    {
        // Non-positive values fall back to 360, and the width is raised to the minimum. For
        // example, a minimum of 400 with a width of 300 gives 400 for both, and a width of 0 with
        // the default minimum gives 360.
        var minList = ListMinWidth > 0 ? ListMinWidth : 360;
        var desiredList = ListColumnWidth > 0 ? ListColumnWidth : 360;
        if (desiredList < minList)
            desiredList = minList;

        _listColumnDef.MinWidth = minList;
        _listColumnDef.Width = new GridLength(desiredList);
    }

    private static void OnListColumnMetricsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Before Loaded there is nothing to do here; the Loaded handler applies the current
        // values.
        if (d is FeatureSplitView view && view.IsLoaded)
            view.ApplyListColumnMetrics();
    }

    private static Border CreateColumnBorder(string automationId, string name)
    {
        var border = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            SnapsToDevicePixels = true,
            ClipToBounds = true,
            MinHeight = 0
        };
        // Resource references are used so the brushes follow theme resource changes rather than
        // being fixed when the border is created.
        border.SetResourceReference(Border.BackgroundProperty, "LayerFillColorDefaultBrush");
        border.SetResourceReference(Border.BorderBrushProperty, "CardStrokeColorDefaultBrush");
        AutomationProperties.SetAutomationId(border, automationId);
        AutomationProperties.SetName(border, name);
        return border;
    }
}
