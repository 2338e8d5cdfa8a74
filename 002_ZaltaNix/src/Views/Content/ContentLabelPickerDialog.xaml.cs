using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content;

/// <summary>
/// Modal list of the label filter's options ("All labels" first). Picking one closes the dialog
/// with true; the caller applies <see cref="ChosenName"/>.
/// </summary>
public partial class ContentLabelPickerDialog : FluentWindow
{
    public ContentLabelPickerDialog(IReadOnlyList<string> options, string? selectedOption)
    {
        InitializeComponent();
        OptionList.ItemsSource = options;
        OptionList.SelectedItem = selectedOption;
        Loaded += (_, _) =>
        {
            if (OptionList.SelectedItem is not null)
                OptionList.ScrollIntoView(OptionList.SelectedItem);
            OptionList.Focus();
        };
    }

    /// <summary>The picked option; null when the dialog closed without a pick.</summary>
    public string? ChosenName { get; private set; }

    private void OptionList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Choose();

    private void OptionList_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            Choose();
    }

    private void Choose()
    {
        if (OptionList.SelectedItem is not string name)
            return;
        ChosenName = name;
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
