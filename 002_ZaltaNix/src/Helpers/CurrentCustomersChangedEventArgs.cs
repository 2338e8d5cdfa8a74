namespace ZaltaNix.Helpers;

/// <summary>
/// Raised by <see cref="CurrentCustomerSelection"/> whenever the shared selected-customer set
/// changes shape (selected, deselected, cleared) — never when a selected row's data refreshes.
/// </summary>
public sealed class CurrentCustomersChangedEventArgs : EventArgs
{
    /// <summary>
    /// Only the fact that a selection exists is carried, not the selected customers themselves.
    /// </summary>
    public CurrentCustomersChangedEventArgs(bool hasCurrent) => HasCurrent = hasCurrent;

    /// <summary>True when at least one customer is now selected (the CRM icon turns blue).</summary>
    public bool HasCurrent { get; }
}
