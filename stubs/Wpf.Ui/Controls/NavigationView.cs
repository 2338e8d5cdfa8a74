// Stand-in for WPF-UI (not served by NuGet here): the shell's navigation: a pane of menu items (and a footer)
// beside a frame that shows the current page.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Wpf.Ui.Controls;

[TemplatePart(Name = "PART_NavigationViewContentPresenter", Type = typeof(NavigationViewContentPresenter))]
public class NavigationView : Control
{
    public static readonly DependencyProperty PaneFooterProperty = DependencyProperty.Register(
        nameof(PaneFooter), typeof(object), typeof(NavigationView), new PropertyMetadata(null));

    static NavigationView()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationView), new FrameworkPropertyMetadata(typeof(NavigationView)));
    }

    public IList MenuItems { get; } = new ObservableCollection<object>();

    public IList FooterMenuItems { get; } = new ObservableCollection<object>();

    public object? PaneFooter
    {
        get => GetValue(PaneFooterProperty);
        set => SetValue(PaneFooterProperty, value);
    }

    /// <summary>Shows <paramref name="pageContent"/> in the content frame; false before the template is applied.</summary>
    public bool ReplaceContent(UIElement? pageContent, object? dataContext)
    {
        if (GetTemplateChild("PART_NavigationViewContentPresenter") is not NavigationViewContentPresenter presenter)
            return false;
        if (dataContext is not null && pageContent is FrameworkElement element)
            element.DataContext = dataContext;
        return presenter.Navigate(pageContent);
    }
}

/// <summary>Menu entry of a <see cref="NavigationView"/>; clicking it raises Click, and it may hold child entries.</summary>
public class NavigationViewItem : ButtonBase
{
    static NavigationViewItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationViewItem), new FrameworkPropertyMetadata(typeof(NavigationViewItem)));
    }

    public IList MenuItems { get; } = new ObservableCollection<object>();
}

/// <summary>Section header between the entries of a <see cref="NavigationView"/>.</summary>
public class NavigationViewItemHeader : Control
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(NavigationViewItemHeader), new PropertyMetadata(string.Empty));

    static NavigationViewItemHeader()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationViewItemHeader),
            new FrameworkPropertyMetadata(typeof(NavigationViewItemHeader)));
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}

/// <summary>Frame of a <see cref="NavigationView"/>; while the dynamic scroll viewer is enabled it scrolls the page vertically.</summary>
public class NavigationViewContentPresenter : Frame
{
    public static readonly DependencyProperty IsDynamicScrollViewerEnabledProperty = DependencyProperty.Register(
        nameof(IsDynamicScrollViewerEnabled), typeof(bool), typeof(NavigationViewContentPresenter), new PropertyMetadata(true));

    static NavigationViewContentPresenter()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationViewContentPresenter),
            new FrameworkPropertyMetadata(typeof(NavigationViewContentPresenter)));
    }

    public bool IsDynamicScrollViewerEnabled
    {
        get => (bool)GetValue(IsDynamicScrollViewerEnabledProperty);
        set => SetValue(IsDynamicScrollViewerEnabledProperty, value);
    }
}
