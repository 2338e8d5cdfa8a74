/*
 * A display-only row for a selected share link. It exposes title, kind, thumbnail URL and a remove
 * command with its parameter as dependency properties, so the row's XAML can bind to them. The row
 * has no code-behind logic: removal is the bound command's job, run with RemoveCommandParameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZaltaNix.Views.Email;

public sealed partial class SendEmailComposeSelectedShareLinkRow : UserControl
{
    /// <summary>
    /// Registered without metadata, so Title and the other unlabelled properties default to null
    /// until bound.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title),
        typeof(string),
        typeof(SendEmailComposeSelectedShareLinkRow));

    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind),
        typeof(string),
        typeof(SendEmailComposeSelectedShareLinkRow));

    public static readonly DependencyProperty ThumbnailUrlProperty = DependencyProperty.Register(
        nameof(ThumbnailUrl),
        typeof(string),
        typeof(SendEmailComposeSelectedShareLinkRow));

    public static readonly DependencyProperty RemoveCommandProperty = DependencyProperty.Register(
        nameof(RemoveCommand),
        typeof(ICommand),
        typeof(SendEmailComposeSelectedShareLinkRow));

    public static readonly DependencyProperty RemoveCommandParameterProperty = DependencyProperty.Register(
        nameof(RemoveCommandParameter),
        typeof(object),
        typeof(SendEmailComposeSelectedShareLinkRow));

    /// <summary>
    /// Defaults to "Remove", so the remove control still has an accessible name when a host sets
    /// none.
    /// </summary>
    public static readonly DependencyProperty RemoveAutomationNameProperty = DependencyProperty.Register(
        nameof(RemoveAutomationName),
        typeof(string),
        typeof(SendEmailComposeSelectedShareLinkRow),
        new PropertyMetadata("Remove"));

    public SendEmailComposeSelectedShareLinkRow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// WPF bindings and styles call SetValue directly and skip these wrappers, so logic added to a
    /// setter would not run for bound values.
    /// </summary>
    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string? Kind
    {
        get => (string?)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public string? ThumbnailUrl
    {
        get => (string?)GetValue(ThumbnailUrlProperty);
        set => SetValue(ThumbnailUrlProperty, value);
    }

    public ICommand? RemoveCommand
    {
        get => (ICommand?)GetValue(RemoveCommandProperty);
        set => SetValue(RemoveCommandProperty, value);
    }

    public object? RemoveCommandParameter
    {
        get => GetValue(RemoveCommandParameterProperty);
        set => SetValue(RemoveCommandParameterProperty, value);
    }

    public string? RemoveAutomationName
    {
        get => (string?)GetValue(RemoveAutomationNameProperty);
        set => SetValue(RemoveAutomationNameProperty, value);
    }
}
