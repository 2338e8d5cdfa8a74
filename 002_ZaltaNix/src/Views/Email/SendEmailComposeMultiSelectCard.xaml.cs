/*
 * Lets a card toggle its bound item by mouse or keyboard. Both input handlers go through
 * TryToggle, which needs the DataContext to be a SendEmailComposeMultiSelectItem that
 * ToggleCommand accepts. The event is marked handled only when the command actually runs, so any
 * other input keeps routing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Email;

/// <summary>Selectable card in the multi-select picker: a left click or Enter/Space toggles
/// the bound item through <see cref="ToggleCommand"/>.</summary>
public partial class SendEmailComposeMultiSelectCard : UserControl
{
    public static readonly DependencyProperty ToggleCommandProperty =
        DependencyProperty.Register(nameof(ToggleCommand), typeof(ICommand), typeof(SendEmailComposeMultiSelectCard));

    /// <summary>
    /// The default of 320 applies when the markup sets no width, as 160 does for ScreenshotHeight
    /// below.
    /// </summary>
    public static readonly DependencyProperty CardWidthProperty =
        DependencyProperty.Register(nameof(CardWidth), typeof(double), typeof(SendEmailComposeMultiSelectCard), new PropertyMetadata(320d));

    public static readonly DependencyProperty ScreenshotHeightProperty =
        DependencyProperty.Register(nameof(ScreenshotHeight), typeof(double), typeof(SendEmailComposeMultiSelectCard), new PropertyMetadata(160d));

    /// <summary>Width of the card.</summary>
    public double CardWidth
    {
        get => (double)GetValue(CardWidthProperty);
        set => SetValue(CardWidthProperty, value);
    }

    /// <summary>Height of the card's preview image.</summary>
    public double ScreenshotHeight
    {
        get => (double)GetValue(ScreenshotHeightProperty);
        set => SetValue(ScreenshotHeightProperty, value);
    }

    /// <summary>Command run with the card's item when the card is toggled.</summary>
    public ICommand? ToggleCommand
    {
        get => (ICommand?)GetValue(ToggleCommandProperty);
        set => SetValue(ToggleCommandProperty, value);
    }

    public SendEmailComposeMultiSelectCard()
    {
        InitializeComponent();
    }

    private void OnCardActivate(object sender, MouseButtonEventArgs e)
    {
        // An event already handled by a child element is left alone, so a click consumed inside
        // the card does not also toggle it.
        if (e.Handled) return;
        if (TryToggle()) e.Handled = true;
    }

    private void OnCardKeyDown(object sender, KeyEventArgs e)
    {
        // Any other key returns without touching Handled.
        if (e.Key is not (Key.Enter or Key.Space)) return;
        if (TryToggle()) e.Handled = true;
    }

    private bool TryToggle()
    {
        if (DataContext is not SendEmailComposeMultiSelectItem item) return false;
        // A null command compares as null rather than true, so both a missing command and one that
        // refuses the item give false.
        if (ToggleCommand?.CanExecute(item) != true) return false;
        ToggleCommand.Execute(item);
        return true;
    }

}
