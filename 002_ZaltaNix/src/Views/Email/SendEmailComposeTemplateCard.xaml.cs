/*
 * A clickable template card whose DataContext is a SendEmailComposeTemplateCardItem. A mouse click
 * or Enter runs SelectCommand with that item's Template, provided the command can execute. The
 * width and screenshot height are bindable sizes, defaulting to 320 and 160.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Email;

public partial class SendEmailComposeTemplateCard : UserControl
{
    public static readonly DependencyProperty SelectCommandProperty = DependencyProperty.Register(
        nameof(SelectCommand),
        typeof(ICommand),
        typeof(SendEmailComposeTemplateCard));

    public static readonly DependencyProperty ShowDetailsCommandProperty = DependencyProperty.Register(
        nameof(ShowDetailsCommand),
        typeof(ICommand),
        typeof(SendEmailComposeTemplateCard));

    public static readonly DependencyProperty CardWidthProperty = DependencyProperty.Register(
        nameof(CardWidth),
        typeof(double),
        typeof(SendEmailComposeTemplateCard),
        new PropertyMetadata(320d));

    public static readonly DependencyProperty ScreenshotHeightProperty = DependencyProperty.Register(
        nameof(ScreenshotHeight),
        typeof(double),
        typeof(SendEmailComposeTemplateCard),
        new PropertyMetadata(160d));

    public SendEmailComposeTemplateCard()
    {
        InitializeComponent();
    }

    public ICommand? SelectCommand
    {
        get => (ICommand?)GetValue(SelectCommandProperty);
        set => SetValue(SelectCommandProperty, value);
    }

    public ICommand? ShowDetailsCommand
    {
        get => (ICommand?)GetValue(ShowDetailsCommandProperty);
        set => SetValue(ShowDetailsCommandProperty, value);
    }

    public double CardWidth
    {
        get => (double)GetValue(CardWidthProperty);
        set => SetValue(CardWidthProperty, value);
    }

    public double ScreenshotHeight
    {
        get => (double)GetValue(ScreenshotHeightProperty);
        set => SetValue(ScreenshotHeightProperty, value);
    }

    /// <summary>
    /// Skips events a nested element has already handled, so a click on an inner control does not
    /// also select the card.
    /// </summary>
    private void OnCardActivate(object sender, MouseButtonEventArgs e)
    {
        if (e.Handled)
        {
            return;
        }

        TryActivate();
    }

    /// <summary>
    /// Marks Enter handled only when a selection actually ran, so an Enter the card could not use
    /// keeps bubbling to its parents.
    /// </summary>
    private void OnCardKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }

        if (TryActivate())
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Returns false when the DataContext is not a card item, the command is unset, or CanExecute
    /// rejects the template. Execute runs only after a true CanExecute.
    /// </summary>
    private bool TryActivate()
    {
        if (DataContext is not SendEmailComposeTemplateCardItem item)
        {
            return false;
        }

        if (SelectCommand?.CanExecute(item.Template) is not true)
        {
            return false;
        }

        SelectCommand.Execute(item.Template);
        return true;
    }
}
