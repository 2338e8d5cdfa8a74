/*
 * Shows the current salutation, or EmptyLabel when there is none, on a button. Clicking it loads
 * the salutation catalog, raises CatalogLoaded, and opens SalutationChoiceDialog as a modal
 * dialog. A confirmed choice is written to Value, which binds two-way, and then the bubbling
 * ValueChanged event is raised. Changes to Value, EmptyLabel or FieldAutomationId refresh the
 * button's text, colour and automation id.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services;
using ZaltaNix.Views.Contacts.Dialogs;
using Wpf.Ui.Controls;

namespace ZaltaNix.Controls;

/// <summary>Salutation picker that opens a choice dialog over the contact salutation catalog.</summary>
public sealed partial class SalutationField : UserControl
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(string), typeof(SalutationField),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnChromeChanged));

    public static readonly DependencyProperty EmptyLabelProperty = DependencyProperty.Register(
        nameof(EmptyLabel), typeof(string), typeof(SalutationField),
        new PropertyMetadata("None", OnChromeChanged));

    public static readonly DependencyProperty FieldAutomationIdProperty = DependencyProperty.Register(
        nameof(FieldAutomationId), typeof(string), typeof(SalutationField),
        new PropertyMetadata("SalutationField", OnChromeChanged));

    public static readonly RoutedEvent ValueChangedEvent =
        EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(SalutationField));

    /// <summary>
    /// True while a click is being handled, through both the catalog await and the modal dialog.
    /// Repeat clicks are ignored until the finally block resets it.
    /// </summary>
    private bool _opening;

    public SalutationField()
    {
        InitializeComponent();
        // Default metadata values do not invoke the change callback, so the initial text is set
        // here, after the named elements exist.
        RefreshChrome();
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string EmptyLabel
    {
        get => (string)GetValue(EmptyLabelProperty);
        set => SetValue(EmptyLabelProperty, value);
    }

    public string FieldAutomationId
    {
        get => (string)GetValue(FieldAutomationIdProperty);
        set => SetValue(FieldAutomationIdProperty, value);
    }

    public event RoutedEventHandler ValueChanged
    {
        add => AddHandler(ValueChangedEvent, value);
        remove => RemoveHandler(ValueChangedEvent, value);
    }

    /// <summary>Fires once per open with the loaded salutation catalog rows.</summary>
    public event EventHandler<IReadOnlyList<ContactSalutationEntity>>? CatalogLoaded;

    private static void OnChromeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SalutationField)d).RefreshChrome();
    }

    private void RefreshChrome()
    {
        // Returns early while the named elements are not yet created.
        if (ValueText is null || OpenButton is null)
            return;

        // A whitespace-only value counts as empty, so "  " shows EmptyLabel in the secondary
        // colour.
        var hasValue = !string.IsNullOrWhiteSpace(Value);
        ValueText.Text = hasValue ? Value : EmptyLabel;
        ValueText.Appearance = hasValue ? TextColor.Primary : TextColor.Secondary;

        AutomationProperties.SetAutomationId(OpenButton, FieldAutomationId);
        AutomationProperties.SetName(OpenButton, "Salutation");
    }

    private async void Open_Click(object sender, RoutedEventArgs e)
    {
        if (_opening || !IsEnabled) return;
        _opening = true;
        try
        {
            var service = App.GetService<ContactSalutationService>();
            ContactSalutationCatalogSnapshot catalog;
            try
            {
                catalog = await service.LoadSnapshotAsync();
            }
            catch (Exception ex)
            {
                // A failure to log is also swallowed, so the fallback catalog is still used.
                try { App.GetService<ILogger<SalutationField>>().LogWarning(ex, "Could not load contact salutations"); }
                catch { /* logging is best-effort too */ }
                // With the fallback empty catalog the dialog still opens, so the user can still
                // clear or keep the current value.
                catalog = new ContactSalutationCatalogSnapshot("en", []);
            }

            // Raised even with the fallback rows, and before the IsLoaded check, so subscribers
            // get the rows on every handled click.
            CatalogLoaded?.Invoke(this, catalog.Rows);

            // The catalog query above is async; the form may have navigated away while we awaited.
            if (!IsLoaded) return;

            var dialog = new SalutationChoiceDialog(catalog.UserLocale, catalog.Rows, Value, EmptyLabel)
            {
                Owner = Window.GetWindow(this)
            };
            // Cancelling or closing the dialog leaves Value unchanged and raises no event.
            if (dialog.ShowDialog() != true) return;

            // Cleared gives an empty string, and a null SelectedValue also becomes empty.
            Value = dialog.Cleared ? string.Empty : dialog.SelectedValue ?? string.Empty;
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
        }
        finally
        {
            _opening = false;
        }
    }
}
