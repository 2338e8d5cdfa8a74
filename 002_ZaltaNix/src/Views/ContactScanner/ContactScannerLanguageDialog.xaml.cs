/*
 * Lets the user pick the contact scanner language from a list filtered by the search box and saves
 * each new pick to settings at once. The list is rebuilt on load, on every search change and after
 * every pick, with the row matching the current key marked and selected. The _binding flag stops
 * the selection events raised by a rebuild from being treated as user picks.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;

namespace ZaltaNix.Views.ContactScanner;

public partial class ContactScannerLanguageDialog : FluentWindow
{
    private readonly ISettingsService _settings;
    private string _selectedKey;
    private bool _binding;

    public ContactScannerLanguageDialog(ISettingsService settings)
    {
        _settings = settings;
        // The stored setting goes through ToApiHint so it can be compared with list keys, which is
        // done ignoring case.
        _selectedKey = ContactScannerLanguages.ToApiHint(settings.ContactScannerLanguage);
        InitializeComponent();
        Loaded += (_, _) => BindList();
    }

    public static void ShowPicker(Window? owner, ISettingsService settings)
    {
        var dialog = new ContactScannerLanguageDialog(settings);
        if (owner is not null)
            dialog.Owner = owner;
        dialog.ShowDialog();
    }

    private void BindList()
    {
        // Setting ItemsSource and SelectedItem raises SelectionChanged, and this flag makes the
        // handler ignore those events so a rebuild never writes settings.
        _binding = true;
        try
        {
            var filtered = ContactScannerLanguages.Filter(SearchBox.Text)
                .Select(l => new ContactScannerLanguageRow(l.Key, l.Display,
                    string.Equals(l.Key, _selectedKey, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            LanguagesList.ItemsSource = filtered;
            // When the search hides the current language, no row matches and the selection is
            // null.
            LanguagesList.SelectedItem = filtered.FirstOrDefault(r => r.IsSelected);
        }
        finally
        {
            _binding = false;
        }
    }

    private void SearchBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args) =>
        BindList();

    private void LanguagesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_binding)
            return;
        if (LanguagesList.SelectedItem is not ContactScannerLanguageRow row)
            return;
        // Picking the language that is already current, in any letter case, neither saves nor
        // rebinds.
        if (string.Equals(row.Key, _selectedKey, StringComparison.OrdinalIgnoreCase))
            return;
        _selectedKey = row.Key;
        _settings.ContactScannerLanguage = row.Key;
        BindList();
    }
}

internal sealed record ContactScannerLanguageRow(string Key, string DisplayName, bool IsSelected);
