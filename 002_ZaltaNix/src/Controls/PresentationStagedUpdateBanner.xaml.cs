/*
 * Code-behind for a staged-update banner. It holds only four dependency properties for its XAML to
 * bind to: two layout switches and the commands for starting and cancelling an update. The base
 * type comes from the XAML-generated part of this partial class.
 */
using System.Windows;
using System.Windows.Input;

namespace ZaltaNix.Controls;

/// <summary>Consistent staged-update prompt.</summary>
public sealed partial class PresentationStagedUpdateBanner
{
    /// <summary>
    /// Compact defaults to false.
    /// </summary>
    public static readonly DependencyProperty CompactProperty = DependencyProperty.Register(
        nameof(Compact), typeof(bool), typeof(PresentationStagedUpdateBanner),
        new PropertyMetadata(false));

    /// <summary>When true, shows a read-only status line with no action buttons or actions strip.</summary>
    public static readonly DependencyProperty UpdatedOnlyProperty = DependencyProperty.Register(
        nameof(UpdatedOnly), typeof(bool), typeof(PresentationStagedUpdateBanner),
        new PropertyMetadata(false));

    /// <summary>
    /// StartUpdateCommand has no default and stays null until bound or set.
    /// </summary>
    public static readonly DependencyProperty StartUpdateCommandProperty = DependencyProperty.Register(
        nameof(StartUpdateCommand), typeof(ICommand), typeof(PresentationStagedUpdateBanner));

    /// <summary>
    /// CancelUpdateCommand likewise stays null until bound or set.
    /// </summary>
    public static readonly DependencyProperty CancelUpdateCommandProperty = DependencyProperty.Register(
        nameof(CancelUpdateCommand), typeof(ICommand), typeof(PresentationStagedUpdateBanner));

    public bool Compact
    {
        get => (bool)GetValue(CompactProperty);
        set => SetValue(CompactProperty, value);
    }

    public bool UpdatedOnly
    {
        get => (bool)GetValue(UpdatedOnlyProperty);
        set => SetValue(UpdatedOnlyProperty, value);
    }

    public ICommand? StartUpdateCommand
    {
        get => (ICommand?)GetValue(StartUpdateCommandProperty);
        set => SetValue(StartUpdateCommandProperty, value);
    }

    public ICommand? CancelUpdateCommand
    {
        get => (ICommand?)GetValue(CancelUpdateCommandProperty);
        set => SetValue(CancelUpdateCommandProperty, value);
    }

    public PresentationStagedUpdateBanner()
    {
        InitializeComponent();
    }
}
