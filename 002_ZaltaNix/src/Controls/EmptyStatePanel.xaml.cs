/*
 * An empty-state user control exposing a symbol, title, message, action content and a hero flag.
 * Only Symbol is copied into code by hand, onto the Icon element: once on Loaded and again on
 * every later change. Title, Message, ActionContent and Hero have no callbacks here.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ZaltaNix.Controls;

/// <summary>
/// Canonical empty-state surface: icon + title + message with an optional
/// action slot.
/// </summary>
public sealed partial class EmptyStatePanel : UserControl
{
    /// <summary>
    /// The default symbol is ImageOff24; the change callback copies each new value onto the icon.
    /// </summary>
    public static readonly DependencyProperty SymbolProperty =
        DependencyProperty.Register(nameof(Symbol), typeof(SymbolRegular), typeof(EmptyStatePanel),
            new PropertyMetadata(SymbolRegular.ImageOff24, OnSymbolChanged));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(EmptyStatePanel));

    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(EmptyStatePanel));

    public static readonly DependencyProperty ActionContentProperty =
        DependencyProperty.Register(nameof(ActionContent), typeof(object), typeof(EmptyStatePanel));

    public static readonly DependencyProperty HeroProperty =
        DependencyProperty.Register(nameof(Hero), typeof(bool), typeof(EmptyStatePanel),
            new PropertyMetadata(false));

    public SymbolRegular Symbol
    {
        get => (SymbolRegular)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public object? ActionContent
    {
        get => GetValue(ActionContentProperty);
        set => SetValue(ActionContentProperty, value);
    }

    public bool Hero
    {
        get => (bool)GetValue(HeroProperty);
        set => SetValue(HeroProperty, value);
    }

    public EmptyStatePanel()
    {
        InitializeComponent();
        // Applies the current symbol on load, including the default, which raises no change
        // callback.
        Loaded += (_, _) => Icon.Symbol = Symbol;
    }

    /// <summary>
    /// Skips the update while Icon is still null; the Loaded handler then applies the value.
    /// </summary>
    private static void OnSymbolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EmptyStatePanel panel && panel.Icon is not null)
            panel.Icon.Symbol = (SymbolRegular)e.NewValue;
    }
}
