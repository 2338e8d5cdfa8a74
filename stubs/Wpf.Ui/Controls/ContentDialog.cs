// Stand-in for WPF-UI (not served by NuGet here): in-window dialogs. A ContentDialog is shown as the content of a
// ContentDialogHost laid over the window and completes with the button that closed it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Wpf.Ui.Controls;

/// <summary>Overlay that shows the open <see cref="ContentDialog"/> as its content.</summary>
public class ContentDialogHost : ContentControl
{
}

[TemplatePart(Name = "PART_PrimaryButton", Type = typeof(System.Windows.Controls.Button))]
[TemplatePart(Name = "PART_CloseButton", Type = typeof(System.Windows.Controls.Button))]
public class ContentDialog : ContentControl
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(object), typeof(ContentDialog), new PropertyMetadata(null));

    public static readonly DependencyProperty PrimaryButtonTextProperty = DependencyProperty.Register(
        nameof(PrimaryButtonText), typeof(string), typeof(ContentDialog), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty CloseButtonTextProperty = DependencyProperty.Register(
        nameof(CloseButtonText), typeof(string), typeof(ContentDialog), new PropertyMetadata("Close"));

    public static readonly DependencyProperty PrimaryButtonIconProperty = DependencyProperty.Register(
        nameof(PrimaryButtonIcon), typeof(IconElement), typeof(ContentDialog), new PropertyMetadata(null));

    public static readonly DependencyProperty IsPrimaryButtonEnabledProperty = DependencyProperty.Register(
        nameof(IsPrimaryButtonEnabled), typeof(bool), typeof(ContentDialog), new PropertyMetadata(true));

    public static readonly DependencyProperty IsSecondaryButtonEnabledProperty = DependencyProperty.Register(
        nameof(IsSecondaryButtonEnabled), typeof(bool), typeof(ContentDialog), new PropertyMetadata(true));

    public static readonly DependencyProperty PrimaryButtonAppearanceProperty = DependencyProperty.Register(
        nameof(PrimaryButtonAppearance), typeof(ControlAppearance), typeof(ContentDialog),
        new PropertyMetadata(ControlAppearance.Primary));

    public static readonly DependencyProperty DefaultButtonProperty = DependencyProperty.Register(
        nameof(DefaultButton), typeof(ContentDialogButton), typeof(ContentDialog),
        new PropertyMetadata(ContentDialogButton.Primary));

    private TaskCompletionSource<ContentDialogResult>? _shown;

    static ContentDialog()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentDialog), new FrameworkPropertyMetadata(typeof(ContentDialog)));
    }

    public ContentDialog()
    {
    }

    public ContentDialog(ContentDialogHost? dialogHost)
    {
        DialogHost = dialogHost;
    }

    public object? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string PrimaryButtonText
    {
        get => (string)GetValue(PrimaryButtonTextProperty);
        set => SetValue(PrimaryButtonTextProperty, value);
    }

    public string CloseButtonText
    {
        get => (string)GetValue(CloseButtonTextProperty);
        set => SetValue(CloseButtonTextProperty, value);
    }

    public IconElement? PrimaryButtonIcon
    {
        get => (IconElement?)GetValue(PrimaryButtonIconProperty);
        set => SetValue(PrimaryButtonIconProperty, value);
    }

    public bool IsPrimaryButtonEnabled
    {
        get => (bool)GetValue(IsPrimaryButtonEnabledProperty);
        set => SetValue(IsPrimaryButtonEnabledProperty, value);
    }

    /// <summary>The stand-in dialog has no secondary button; the flag is kept as set.</summary>
    public bool IsSecondaryButtonEnabled
    {
        get => (bool)GetValue(IsSecondaryButtonEnabledProperty);
        set => SetValue(IsSecondaryButtonEnabledProperty, value);
    }

    public ControlAppearance PrimaryButtonAppearance
    {
        get => (ControlAppearance)GetValue(PrimaryButtonAppearanceProperty);
        set => SetValue(PrimaryButtonAppearanceProperty, value);
    }

    /// <summary>The button that Enter presses.</summary>
    public ContentDialogButton DefaultButton
    {
        get => (ContentDialogButton)GetValue(DefaultButtonProperty);
        set => SetValue(DefaultButtonProperty, value);
    }

    internal ContentDialogHost? DialogHost { get; set; }

    /// <summary>Raised when a button is pressed, before the dialog closes; setting Cancel keeps it open.</summary>
    public event TypedEventHandler<ContentDialog, ContentDialogClosingEventArgs>? Closing;

    /// <summary>Shows the dialog in its host and completes with the result when it closes or is cancelled.</summary>
    public Task<ContentDialogResult> ShowAsync(CancellationToken cancellationToken = default)
    {
        if (DialogHost is null)
            throw new InvalidOperationException("The ContentDialog has no ContentDialogHost to show in.");

        _shown = new TaskCompletionSource<ContentDialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        var registration = cancellationToken.Register(() => Dispatcher.BeginInvoke(() => Hide(ContentDialogResult.None)));
        _shown.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);

        DialogHost.Content = this;
        Focus();
        return _shown.Task;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("PART_PrimaryButton") is System.Windows.Controls.Button primary)
            primary.Click += (_, _) => OnButtonPressed(ContentDialogResult.Primary);
        if (GetTemplateChild("PART_CloseButton") is System.Windows.Controls.Button close)
            close.Click += (_, _) => OnButtonPressed(ContentDialogResult.None);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Escape)
        {
            OnButtonPressed(ContentDialogResult.None);
            e.Handled = true;
        }
        else if (e.Key == Key.Enter)
        {
            OnButtonPressed(DefaultButton == ContentDialogButton.Primary && IsPrimaryButtonEnabled
                ? ContentDialogResult.Primary
                : ContentDialogResult.None);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Only Closing is raised here, unlike WPF-UI's dialog, which also raises ButtonClicked for the
    /// pressed button and Closed once the dialog is hidden.
    /// </summary>
    private void OnButtonPressed(ContentDialogResult result)
    {
        var closing = new ContentDialogClosingEventArgs(result);
        Closing?.Invoke(this, closing);
        if (!closing.Cancel)
            Hide(result);
    }

    private void Hide(ContentDialogResult result)
    {
        if (_shown is null)
            return;
        if (DialogHost is not null && ReferenceEquals(DialogHost.Content, this))
            DialogHost.Content = null;
        var shown = _shown;
        _shown = null;
        shown.TrySetResult(result);
    }
}

public class ContentDialogClosingEventArgs : RoutedEventArgs
{
    public ContentDialogClosingEventArgs(ContentDialogResult result)
    {
        Result = result;
    }

    public ContentDialogResult Result { get; }

    public bool Cancel { get; set; }
}
