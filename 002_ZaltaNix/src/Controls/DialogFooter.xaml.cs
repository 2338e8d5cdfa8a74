/*
 * A dialog footer with a Cancel button and a primary button whose clicks are re-raised as bubbling
 * PrimaryClick and CancelClick routed events sourced at the footer. ShowPrimary and the two
 * automation ids are pushed onto the named buttons in two ways: once on Loaded with the current
 * values, and again from property-change callbacks. The callbacks do nothing while the named
 * button field is still null, so values set before the buttons exist are applied by the Loaded
 * handler.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace ZaltaNix.Controls;

/// <summary>
/// Reusable dialog footer: Cancel and a primary action ("Done" by default).
/// </summary>
public sealed partial class DialogFooter : UserControl
{
    public static readonly DependencyProperty PrimaryLabelProperty =
        DependencyProperty.Register(nameof(PrimaryLabel), typeof(string),
            typeof(DialogFooter), new PropertyMetadata("Done"));

    /// <summary>
    /// No default value is given, so SelectionText is null until set.
    /// </summary>
    public static readonly DependencyProperty SelectionTextProperty =
        DependencyProperty.Register(nameof(SelectionText), typeof(string),
            typeof(DialogFooter));

    /// <summary>Shows or collapses the primary action button.</summary>
    public static readonly DependencyProperty ShowPrimaryProperty =
        DependencyProperty.Register(nameof(ShowPrimary), typeof(bool),
            typeof(DialogFooter), new PropertyMetadata(true, OnShowPrimaryChanged));

    /// <summary>
    /// AutomationIds applied to the footer's own buttons when set.
    /// </summary>
    public static readonly DependencyProperty CancelAutomationIdProperty =
        DependencyProperty.Register(nameof(CancelAutomationId), typeof(string),
            typeof(DialogFooter), new PropertyMetadata(null, OnAutomationIdsChanged));

    /// <summary>
    /// Null by default; the button keeps its own automation id unless a non-empty value is given.
    /// </summary>
    public static readonly DependencyProperty PrimaryAutomationIdProperty =
        DependencyProperty.Register(nameof(PrimaryAutomationId), typeof(string),
            typeof(DialogFooter), new PropertyMetadata(null, OnAutomationIdsChanged));

    public string PrimaryLabel
    {
        get => (string)GetValue(PrimaryLabelProperty);
        set => SetValue(PrimaryLabelProperty, value);
    }

    public string SelectionText
    {
        get => (string)GetValue(SelectionTextProperty);
        set => SetValue(SelectionTextProperty, value);
    }

    public bool ShowPrimary
    {
        get => (bool)GetValue(ShowPrimaryProperty);
        set => SetValue(ShowPrimaryProperty, value);
    }

    public string? CancelAutomationId
    {
        get => (string?)GetValue(CancelAutomationIdProperty);
        set => SetValue(CancelAutomationIdProperty, value);
    }

    public string? PrimaryAutomationId
    {
        get => (string?)GetValue(PrimaryAutomationIdProperty);
        set => SetValue(PrimaryAutomationIdProperty, value);
    }

    /// <summary>
    /// Bubbling lets any ancestor handle the click without wiring the inner buttons.
    /// </summary>
    public static readonly RoutedEvent PrimaryClickEvent =
        EventManager.RegisterRoutedEvent(nameof(PrimaryClick), RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(DialogFooter));

    public static readonly RoutedEvent CancelClickEvent =
        EventManager.RegisterRoutedEvent(nameof(CancelClick), RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(DialogFooter));

    public event RoutedEventHandler PrimaryClick
    {
        add => AddHandler(PrimaryClickEvent, value);
        remove => RemoveHandler(PrimaryClickEvent, value);
    }

    public event RoutedEventHandler CancelClick
    {
        add => AddHandler(CancelClickEvent, value);
        remove => RemoveHandler(CancelClickEvent, value);
    }

    public DialogFooter()
    {
        InitializeComponent();

        // Applies values that were set before the buttons were available.
        Loaded += (_, _) =>
        {
            ApplyPrimaryVisibility();
            ApplyAutomationIds();
        };
    }

    /// <summary>
    /// Checks the button exists before applying, since the callback can run before the control has
    /// loaded.
    /// </summary>
    private static void OnShowPrimaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DialogFooter footer && footer.PrimaryButton is not null)
            footer.ApplyPrimaryVisibility();
    }

    private static void OnAutomationIdsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DialogFooter footer && footer.CancelButton is not null)
            footer.ApplyAutomationIds();
    }

    /// <summary>
    /// Null or empty ids are skipped, so clearing a property leaves the id set earlier on the
    /// button.
    /// </summary>
    private void ApplyAutomationIds()
    {
        if (!string.IsNullOrEmpty(CancelAutomationId))
            AutomationProperties.SetAutomationId(CancelButton, CancelAutomationId);
        if (!string.IsNullOrEmpty(PrimaryAutomationId))
            AutomationProperties.SetAutomationId(PrimaryButton, PrimaryAutomationId);
    }

    /// <summary>
    /// Collapsed rather than Hidden, so the hidden button takes no space in the footer.
    /// </summary>
    private void ApplyPrimaryVisibility() =>
        PrimaryButton.Visibility = ShowPrimary ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The footer, not the inner button, becomes the event source seen by handlers.
    /// </summary>
    private void PrimaryButton_Click(object sender, RoutedEventArgs e) =>
        RaiseEvent(new RoutedEventArgs(PrimaryClickEvent, this));

    private void CancelButton_Click(object sender, RoutedEventArgs e) =>
        RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
}
