/*
 * A compact row pairing a symbol icon with Text. Symbol is copied onto the Icon element by its
 * change callback and again on Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ZaltaNix.Controls;

public partial class ContactCompactFieldRow : UserControl
{
    /// <summary>
    /// The default symbol is given as a numeric enum value.
    /// </summary>
    public static readonly DependencyProperty SymbolProperty =
        DependencyProperty.Register(
            nameof(Symbol),
            typeof(SymbolRegular),
            typeof(ContactCompactFieldRow),
            new PropertyMetadata((SymbolRegular)0xF2BB, OnSymbolChanged));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(ContactCompactFieldRow));

    public SymbolRegular Symbol
    {
        get => (SymbolRegular)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public ContactCompactFieldRow()
    {
        InitializeComponent();

        // WPF does not run the change callback for a default value, so Loaded copies whatever
        // Symbol holds, the default included.
        Loaded += (_, _) =>
        {
            Icon.Symbol = Symbol;
        };
    }

    private static void OnSymbolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Icon can be null if the callback fires before InitializeComponent has assigned the named
        // element.
        if (d is ContactCompactFieldRow row && row.Icon != null)
        {
            row.Icon.Symbol = (SymbolRegular)e.NewValue;
        }
    }
}
