using System.Windows;
using Wpf.Ui.Controls;

namespace ZaltaNix.Controls;

/// <summary>
/// Slot marker for the searchable picker host. Picks which host slot
/// each piece of caller content lands in.
/// </summary>
public enum SearchablePickerSlot
{
    /// <summary>One-line prompt that sits between title and search, e.g. "Pick one or more recipients".</summary>
    Instruction,
    /// <summary>Inline search box (caller builds the actual control; the host just lays it out).</summary>
    Search,
    /// <summary>Scrolling content area for the candidate list — caller's ListView / VirtualizingStackPanel / etc.</summary>
    List,
    /// <summary>Bottom row inside the footer, left of the Done/Cancel buttons — used for "Selected: 3 ×" type chips.</summary>
    Footer,
}
