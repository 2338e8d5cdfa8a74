// Stand-in for WPF-UI (not served by NuGet here): a text box with a drop-down of suggestions filtered from
// OriginalItemsSource as the user types; Enter or picking a suggestion submits the query.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Wpf.Ui.Controls;

[TemplatePart(Name = "PART_TextBox", Type = typeof(System.Windows.Controls.TextBox))]
[TemplatePart(Name = "PART_SuggestionsList", Type = typeof(Selector))]
public class AutoSuggestBox : ItemsControl
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(AutoSuggestBox),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(AutoSuggestBox), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty OriginalItemsSourceProperty = DependencyProperty.Register(
        nameof(OriginalItemsSource), typeof(IList), typeof(AutoSuggestBox),
        new PropertyMetadata(null, (d, _) => ((AutoSuggestBox)d).ShowSuggestions(((AutoSuggestBox)d).Text)));

    public static readonly DependencyProperty IsSuggestionListOpenProperty = DependencyProperty.Register(
        nameof(IsSuggestionListOpen), typeof(bool), typeof(AutoSuggestBox), new PropertyMetadata(false));

    private System.Windows.Controls.TextBox? _textBox;
    private Selector? _suggestions;
    private bool _userTyping;

    static AutoSuggestBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoSuggestBox), new FrameworkPropertyMetadata(typeof(AutoSuggestBox)));
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    /// <summary>All suggestions; the drop-down shows those containing the typed text.</summary>
    public IList? OriginalItemsSource
    {
        get => (IList?)GetValue(OriginalItemsSourceProperty);
        set => SetValue(OriginalItemsSourceProperty, value);
    }

    public bool IsSuggestionListOpen
    {
        get => (bool)GetValue(IsSuggestionListOpenProperty);
        set => SetValue(IsSuggestionListOpenProperty, value);
    }

    public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxTextChangedEventArgs>? TextChanged;

    public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxQuerySubmittedEventArgs>? QuerySubmitted;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _textBox = GetTemplateChild("PART_TextBox") as System.Windows.Controls.TextBox;
        if (_textBox is not null)
        {
            _textBox.Text = Text;
            _textBox.TextChanged += (_, _) =>
            {
                _userTyping = true;
                Text = _textBox.Text;
                _userTyping = false;
            };
            _textBox.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    IsSuggestionListOpen = false;
                    QuerySubmitted?.Invoke(this, new AutoSuggestBoxQuerySubmittedEventArgs());
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    IsSuggestionListOpen = false;
                }
            };
        }

        _suggestions = GetTemplateChild("PART_SuggestionsList") as Selector;
        if (_suggestions is not null)
            _suggestions.SelectionChanged += (_, _) =>
            {
                if (_suggestions.SelectedItem is not { } chosen)
                    return;
                _suggestions.SelectedItem = null;
                IsSuggestionListOpen = false;
                Text = chosen.ToString() ?? string.Empty;
                QuerySubmitted?.Invoke(this, new AutoSuggestBoxQuerySubmittedEventArgs());
            };
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        if (ReferenceEquals(e.NewFocus, this))
            _textBox?.Focus();
    }

    private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (AutoSuggestBox)d;
        var text = (string?)e.NewValue ?? string.Empty;
        if (box._textBox is not null && box._textBox.Text != text)
            box._textBox.Text = text;

        box.ShowSuggestions(text);
        if (box._userTyping)
            box.IsSuggestionListOpen = text.Length > 0 && !box.Items.IsEmpty;
        box.TextChanged?.Invoke(box, new AutoSuggestBoxTextChangedEventArgs());
    }

    /// <summary>Lists the items of <see cref="OriginalItemsSource"/> containing <paramref name="text"/> (all of them for no text).</summary>
    private void ShowSuggestions(string text)
    {
        if (OriginalItemsSource is not { } all)
            return;
        ItemsSource = text.Length == 0
            ? all
            : all.Cast<object>()
                .Where(item => (item.ToString() ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase))
                .ToList();
    }
}

/// <summary>
/// These arguments carry nothing, unlike WPF-UI, whose text-changed arguments give the new text and
/// the reason for the change.
/// </summary>
public class AutoSuggestBoxTextChangedEventArgs : RoutedEventArgs
{
}

/// <summary>
/// These arguments carry nothing, unlike WPF-UI, whose query-submitted arguments give the query
/// text, so a handler here reads the box's Text instead.
/// </summary>
public class AutoSuggestBoxQuerySubmittedEventArgs : RoutedEventArgs
{
}
