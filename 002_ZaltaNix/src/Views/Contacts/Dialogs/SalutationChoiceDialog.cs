/*
 * Shows salutation rows grouped under section headers, lets the user narrow them with a search
 * box, and ends with a chosen value, an explicit clear, or a cancel. The constructor turns
 * ContactSalutationMenu's sections into view models. ApplySearch sets their IsVisible flags on
 * every keystroke, and change notifications let the bound list hide rows and whole sections.
 * Callers read Cleared and SelectedValue once DialogResult is true. Cleared is what tells choosing
 * the empty option apart from cancelling, since SelectedValue is null in both cases.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using Button = Wpf.Ui.Controls.Button;
using TextBlock = Wpf.Ui.Controls.TextBlock;
using TextBox = Wpf.Ui.Controls.TextBox;

namespace ZaltaNix.Views.Contacts.Dialogs;

/// <summary>Searchable salutation picker with section headers.</summary>
public sealed partial class SalutationChoiceDialog : Wpf.Ui.Controls.FluentWindow
{
    private readonly SalutationChoiceSectionModel[] _sections;
    private readonly bool _clearSelected;

    public bool Cleared { get; private set; }
    public string? SelectedValue { get; private set; }

    public SalutationChoiceDialog(
        string userLocale,
        IReadOnlyList<ContactSalutationEntity> rows,
        string? current,
        string emptyChoice)
    {
        var sections = ContactSalutationMenu.Sections(rows, userLocale, current);
        var selected = ContactSalutationMenu.SelectedRow(sections, current);
        // When current matches no row, the empty choice counts as selected and later gets the
        // check mark.
        _clearSelected = selected is null;

        _sections = new SalutationChoiceSectionModel[sections.Count];
        for (var i = 0; i < sections.Count; i++)
        {
            var section = sections[i];
            var rowsModel = new SalutationChoiceRowModel[section.Rows.Count];
            for (var j = 0; j < section.Rows.Count; j++)
            {
                var row = section.Rows[j];
                // IsSelected is fixed here: it marks the current value and never follows later
                // clicks.
                rowsModel[j] = new SalutationChoiceRowModel(row.Value, row == selected);
            }

            _sections[i] = new SalutationChoiceSectionModel(section.Header, rowsModel);
        }

        InitializeComponent();
        // A blank emptyChoice label falls back to None.
        ClearText.Text = string.IsNullOrWhiteSpace(emptyChoice) ? "None" : emptyChoice;
        SectionsList.ItemsSource = _sections;
        // Runs once up front so the clear-row check and the hints match the empty search box.
        ApplySearch();
        Loaded += (_, _) => SearchBox.Focus();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            // Escape closes the dialog as a cancel, leaving Cleared false and SelectedValue null.
            DialogResult = false;
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) => ApplySearch();

    private void ApplySearch()
    {
        var text = (SearchBox.Text ?? "").Trim();
        var hasFilter = text.Length > 0;
        var anyVisible = false;

        foreach (var section in _sections)
        {
            var sectionVisible = false;
            foreach (var row in section.Rows)
            {
                // Case-insensitive substring match on the trimmed text in the current culture. For
                // example, "dr" matches "Dr.", and a section where every row misses is hidden
                // along with its rows.
                var match = !hasFilter
                    || row.Value.Contains(text, StringComparison.CurrentCultureIgnoreCase);
                row.IsVisible = match;
                if (match)
                    sectionVisible = true;
            }

            section.IsVisible = sectionVisible;
            if (sectionVisible)
                anyVisible = true;
        }

        // The clear option is offered only while no filter is typed, and the empty hint appears
        // only when a filter hides every section.
        ClearButton.Visibility = hasFilter ? Visibility.Collapsed : Visibility.Visible;
        ClearCheck.Visibility = !hasFilter && _clearSelected ? Visibility.Visible : Visibility.Collapsed;
        EmptyHint.Visibility = hasFilter && !anyVisible ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Row_Click(object sender, RoutedEventArgs e)
    {
        // Ignores clicks whose sender is not a button tagged with a row model.
        if (sender is not System.Windows.Controls.Button { Tag: SalutationChoiceRowModel row })
            return;

        SelectedValue = row.Value;
        Cleared = false;
        DialogResult = true;
    }

    private void Clear_Click(object sender, RoutedEventArgs e)
    {
        Cleared = true;
        SelectedValue = null;
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}

public abstract class SalutationChoiceVisibility : INotifyPropertyChanged
{
    /// <summary>
    /// Starts as true so an unfiltered list shows everything; the setter raises PropertyChanged
    /// only on a real change.
    /// </summary>
    private bool _isVisible = true;

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible == value)
                return;

            _isVisible = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}

public sealed class SalutationChoiceSectionModel : SalutationChoiceVisibility
{
    public SalutationChoiceSectionModel(string header, IReadOnlyList<SalutationChoiceRowModel> rows)
    {
        Header = header;
        Rows = rows;
    }

    public string Header { get; }
    public IReadOnlyList<SalutationChoiceRowModel> Rows { get; }
}

public sealed class SalutationChoiceRowModel : SalutationChoiceVisibility
{
    public SalutationChoiceRowModel(string value, bool isSelected)
    {
        Value = value;
        IsSelected = isSelected;
    }

    public string Value { get; }
    /// <summary>
    /// Set once in the constructor and raises no change notification.
    /// </summary>
    public bool IsSelected { get; }
}
