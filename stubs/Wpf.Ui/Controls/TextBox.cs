// Stand-in for WPF-UI (not served by NuGet here): text inputs. Placeholder text and icon are kept but not drawn.
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace Wpf.Ui.Controls;

public class TextBox : System.Windows.Controls.TextBox
{
    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(IconElement), typeof(TextBox), new PropertyMetadata(null));

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    public IconElement? Icon
    {
        get => (IconElement?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}

/// <summary>Text box for a number; typing arrow up/down steps it, and invalid input is overwritten on leaving.</summary>
public class NumberBox : TextBox
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double?), typeof(NumberBox),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public static readonly DependencyProperty SpinButtonPlacementModeProperty = DependencyProperty.Register(
        nameof(SpinButtonPlacementMode), typeof(NumberBoxSpinButtonPlacementMode), typeof(NumberBox),
        new PropertyMetadata(NumberBoxSpinButtonPlacementMode.Inline));

    public static readonly DependencyProperty ValidationModeProperty = DependencyProperty.Register(
        nameof(ValidationMode), typeof(NumberBoxValidationMode), typeof(NumberBox),
        new PropertyMetadata(NumberBoxValidationMode.InvalidInputOverwritten));

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public NumberBoxSpinButtonPlacementMode SpinButtonPlacementMode
    {
        get => (NumberBoxSpinButtonPlacementMode)GetValue(SpinButtonPlacementModeProperty);
        set => SetValue(SpinButtonPlacementModeProperty, value);
    }

    public NumberBoxValidationMode ValidationMode
    {
        get => (NumberBoxValidationMode)GetValue(ValidationModeProperty);
        set => SetValue(ValidationModeProperty, value);
    }

    public event TypedEventHandler<NumberBox, NumberBoxValueChangedEventArgs>? ValueChanged;

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key is Key.Up or Key.Down)
        {
            Commit();
            Value = (Value ?? 0) + (e.Key == Key.Up ? 1 : -1);
            e.Handled = true;
        }
        else if (e.Key == Key.Enter)
        {
            Commit();
        }
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        Commit();
    }

    /// <summary>Reads the typed text into <see cref="Value"/>: empty clears it, invalid text is replaced by the value.</summary>
    private void Commit()
    {
        if (string.IsNullOrWhiteSpace(Text))
            Value = null;
        else if (double.TryParse(Text, NumberStyles.Any, CultureInfo.CurrentCulture, out var parsed))
            Value = parsed;
        ShowValue();
    }

    private void ShowValue() => Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (NumberBox)d;
        box.ShowValue();
        box.ValueChanged?.Invoke(box, new NumberBoxValueChangedEventArgs((double?)e.NewValue));
    }
}

public class NumberBoxValueChangedEventArgs : RoutedEventArgs
{
    public NumberBoxValueChangedEventArgs(double? newValue)
    {
        NewValue = newValue;
    }

    public double? NewValue { get; }
}

/// <summary>Masked text input that keeps the typed password in <see cref="Password"/>.</summary>
public class PasswordBox : TextBox
{
    /// <summary>
    /// The mask character is fixed here. WPF-UI's PasswordBox takes it from its PasswordChar
    /// property.
    /// </summary>
    private const char Mask = '\u2022';
    private string _password = string.Empty;
    private bool _masking;

    public string Password => _password;

    public event RoutedEventHandler? PasswordChanged;

    protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        if (_masking)
            return;

        // Edits arrive as changes of the masked text; each one is replayed on the password.
        var text = Text;
        foreach (var change in e.Changes)
        {
            _password = _password.Remove(change.Offset, Math.Min(change.RemovedLength, _password.Length - change.Offset))
                .Insert(change.Offset, text.Substring(change.Offset, change.AddedLength));
        }
        var caret = CaretIndex;
        ShowMask();
        CaretIndex = caret;
        PasswordChanged?.Invoke(this, new RoutedEventArgs());
    }

    private void ShowMask()
    {
        _masking = true;
        Text = new string(Mask, _password.Length);
        _masking = false;
    }
}
