namespace ZaltaNix.Helpers;

using System.Windows;
using Wpf.Ui.Controls;

/// <summary>
/// Pure access logic for the customer-search nav button (v5.1). Separated from
/// <see cref="Windows.MainWindow"/> so the three visibility gates can be unit tested.
/// </summary>
public static class CustomerSearchButtonAccess
{
    /// <summary>
    /// The button shows only when the user's setting enables it, the CRM integration is on,
    /// and a CRM provider is configured. All three must hold.
    /// </summary>
    public static bool IsVisible(bool showCustomerButtonInApp, bool crmEnabled, string? crmProvider)
        => showCustomerButtonInApp
           && crmEnabled
           && !string.IsNullOrWhiteSpace(crmProvider);

    /// <summary>True when at least one customer is checked in the search window (icon fills blue).</summary>
    public static bool IsFilled(int currentCustomerCount) => currentCustomerCount > 0;

    /// <summary>Applies visibility + filled state to the nav control.</summary>
    public static void Apply(UIElement button, SymbolIcon icon, bool visible, bool filled)
    {
        // Collapsed is used instead of Hidden so that the hidden button also gives up its layout
        // space in the nav bar.
        button.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        // The filled state is applied independently of visibility, so a hidden button still keeps
        // its filled state for when it reappears.
        icon.Filled = filled;
    }
}
