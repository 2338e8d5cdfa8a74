// Stand-in for WPF-UI (not served by NuGet here): inline notifications and status controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Wpf.Ui.Controls;

/// <summary>Inline message with a title; shown while <see cref="IsOpen"/>, closed by its close button when closable.</summary>
[TemplatePart(Name = "PART_CloseButton", Type = typeof(System.Windows.Controls.Button))]
public class InfoBar : ContentControl
{
    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(InfoBar), new PropertyMetadata(false));

    public static readonly DependencyProperty IsClosableProperty = DependencyProperty.Register(
        nameof(IsClosable), typeof(bool), typeof(InfoBar), new PropertyMetadata(true));

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(InfoBar), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(string), typeof(InfoBar), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty SeverityProperty = DependencyProperty.Register(
        nameof(Severity), typeof(InfoBarSeverity), typeof(InfoBar), new PropertyMetadata(InfoBarSeverity.Informational));

    static InfoBar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoBar), new FrameworkPropertyMetadata(typeof(InfoBar)));
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public bool IsClosable
    {
        get => (bool)GetValue(IsClosableProperty);
        set => SetValue(IsClosableProperty, value);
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

    public InfoBarSeverity Severity
    {
        get => (InfoBarSeverity)GetValue(SeverityProperty);
        set => SetValue(SeverityProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("PART_CloseButton") is System.Windows.Controls.Button close)
            close.Click += (_, _) => IsOpen = false;
    }
}

/// <summary>Small badge showing a count or short value.</summary>
public class InfoBadge : Control
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(string), typeof(InfoBadge), new PropertyMetadata(string.Empty));

    static InfoBadge()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoBadge), new FrameworkPropertyMetadata(typeof(InfoBadge)));
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }
}

/// <summary>Progress indicator: <see cref="Progress"/> in percent, or busy while <see cref="IsIndeterminate"/>.</summary>
public class ProgressRing : Control
{
    public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(
        nameof(Progress), typeof(double), typeof(ProgressRing), new PropertyMetadata(50d));

    public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register(
        nameof(IsIndeterminate), typeof(bool), typeof(ProgressRing), new PropertyMetadata(false));

    static ProgressRing()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
    }

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    public bool IsIndeterminate
    {
        get => (bool)GetValue(IsIndeterminateProperty);
        set => SetValue(IsIndeterminateProperty, value);
    }
}

/// <summary>Thumb up / thumb down choice; clicking the chosen thumb again clears it.</summary>
[TemplatePart(Name = "PART_LikeButton", Type = typeof(ButtonBase))]
[TemplatePart(Name = "PART_DislikeButton", Type = typeof(ButtonBase))]
public class ThumbRate : Control
{
    public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
        nameof(State), typeof(ThumbRateState), typeof(ThumbRate),
        new FrameworkPropertyMetadata(ThumbRateState.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnStateChanged));

    static ThumbRate()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ThumbRate), new FrameworkPropertyMetadata(typeof(ThumbRate)));
    }

    public ThumbRateState State
    {
        get => (ThumbRateState)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public event TypedEventHandler<ThumbRate, RoutedEventArgs>? StateChanged;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("PART_LikeButton") is ButtonBase like)
            like.Click += (_, _) => SetCurrentValue(StateProperty, State == ThumbRateState.Liked ? ThumbRateState.None : ThumbRateState.Liked);
        if (GetTemplateChild("PART_DislikeButton") is ButtonBase dislike)
            dislike.Click += (_, _) => SetCurrentValue(StateProperty, State == ThumbRateState.Disliked ? ThumbRateState.None : ThumbRateState.Disliked);
    }

    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var rate = (ThumbRate)d;
        rate.StateChanged?.Invoke(rate, new RoutedEventArgs());
    }
}

/// <summary>Row of <see cref="MaxRating"/> stars; clicking a star sets <see cref="Value"/>.</summary>
public class RatingControl : ContentControl
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double), typeof(RatingControl),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public static readonly DependencyProperty MaxRatingProperty = DependencyProperty.Register(
        nameof(MaxRating), typeof(int), typeof(RatingControl), new PropertyMetadata(5, (d, _) => ((RatingControl)d).ShowStars()));

    public static readonly DependencyProperty HalfStarEnabledProperty = DependencyProperty.Register(
        nameof(HalfStarEnabled), typeof(bool), typeof(RatingControl), new PropertyMetadata(true));

    public RatingControl()
    {
        ShowStars();
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public int MaxRating
    {
        get => (int)GetValue(MaxRatingProperty);
        set => SetValue(MaxRatingProperty, value);
    }

    /// <summary>Kept for callers; the stand-in's stars set whole values only.</summary>
    public bool HalfStarEnabled
    {
        get => (bool)GetValue(HalfStarEnabledProperty);
        set => SetValue(HalfStarEnabledProperty, value);
    }

    public event TypedEventHandler<RatingControl, RoutedEventArgs>? ValueChanged;

    private void ShowStars()
    {
        var stars = new StackPanel { Orientation = Orientation.Horizontal };
        for (var i = 1; i <= MaxRating; i++)
        {
            var star = i;
            var button = new System.Windows.Controls.Button
            {
                Content = star <= Value ? "\u2605" : "\u2606",
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                FontSize = 18,
            };
            // Clicking the current value again clears the rating.
            button.Click += (_, _) => Value = Value == star ? 0 : star;
            stars.Children.Add(button);
        }
        Content = stars;
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var rating = (RatingControl)d;
        rating.ShowStars();
        rating.ValueChanged?.Invoke(rating, new RoutedEventArgs());
    }
}
