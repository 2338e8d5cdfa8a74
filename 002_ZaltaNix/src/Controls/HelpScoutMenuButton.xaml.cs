/*
 * Shows a Help button that, when clicked, asks HelpScoutSupportService to open its report form,
 * passing the containing window and PrefilledReportSubject. ShowLabel and CompactForTitleBar both
 * re-run ApplyLabelChrome when they change, and Loaded runs it once more. That method sets whether
 * the caption is shown and chooses between the title-bar style and the default style.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Services;

namespace ZaltaNix.Controls;

/// <summary>Menu-bar Help button with Report a problem (Help Scout contact form).</summary>
public partial class HelpScoutMenuButton : UserControl
{
    public static readonly DependencyProperty ShowLabelProperty = DependencyProperty.Register(
        nameof(ShowLabel), typeof(bool), typeof(HelpScoutMenuButton),
        new PropertyMetadata(false, static (d, _) =>
        {
            if (d is HelpScoutMenuButton button)
                button.ApplyLabelChrome();
        }));

    /// <summary>
    /// Defaults to null and is passed on unchanged when the button is clicked.
    /// </summary>
    public static readonly DependencyProperty PrefilledReportSubjectProperty = DependencyProperty.Register(
        nameof(PrefilledReportSubject), typeof(string), typeof(HelpScoutMenuButton),
        new PropertyMetadata(null));

    /// <summary>True when the button sits in a custom title bar (feature viewer). Uses <c>ViewerTitleBarActionButton</c>.</summary>
    public static readonly DependencyProperty CompactForTitleBarProperty = DependencyProperty.Register(
        nameof(CompactForTitleBar), typeof(bool), typeof(HelpScoutMenuButton),
        new PropertyMetadata(false, static (d, _) =>
        {
            if (d is HelpScoutMenuButton button)
                button.ApplyLabelChrome();
        }));

    public bool ShowLabel
    {
        get => (bool)GetValue(ShowLabelProperty);
        set => SetValue(ShowLabelProperty, value);
    }

    public string? PrefilledReportSubject
    {
        get => (string?)GetValue(PrefilledReportSubjectProperty);
        set => SetValue(PrefilledReportSubjectProperty, value);
    }

    public bool CompactForTitleBar
    {
        get => (bool)GetValue(CompactForTitleBarProperty);
        set => SetValue(CompactForTitleBarProperty, value);
    }

    public HelpScoutMenuButton()
    {
        InitializeComponent();

        // The style is looked up by resource key, and TryFindResource searches upward from this
        // control. Re-applying on Loaded picks up a style defined by an ancestor once the control
        // is in the tree.
        Loaded += (_, _) => ApplyLabelChrome();
    }

    /// <summary>
    /// Shows or hides the caption and applies the title-bar style when the button is compact
    /// and has no caption.
    /// </summary>
    private void ApplyLabelChrome()
    {
        HelpLabel.Visibility = ShowLabel ? Visibility.Visible : Visibility.Collapsed;

        // If the title-bar style cannot be found, control falls through to clearing the style,
        // just as for the non-compact case.
        if (CompactForTitleBar && !ShowLabel)
        {
            if (TryFindResource("ViewerTitleBarActionButton") is Style titleBarStyle)
            {
                HelpButton.Style = titleBarStyle;
                return;
            }
        }

        // Removes any title-bar style set earlier, so switching ShowLabel on or CompactForTitleBar
        // off goes back to the default style.
        HelpButton.ClearValue(StyleProperty);
    }

    private void HelpButton_Click(object sender, RoutedEventArgs e)
    {
        // Window.GetWindow can return null when the control is not inside a window, and that null
        // is passed on as is.
        App.GetService<HelpScoutSupportService>()
            .OpenReportProblem(Window.GetWindow(this), PrefilledReportSubject);
    }
}
