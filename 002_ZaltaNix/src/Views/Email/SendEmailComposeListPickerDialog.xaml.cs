/*
 * Seeds the list box's multi-selection from the attached ids and keeps a count line current as the
 * selection changes. The chosen lists are copied out only when Done is pressed, so Cancel leaves
 * SelectedLists empty.
 */
using System.Windows;
using ZaltaNix.Data.Entities;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Email;

/// <summary>
/// Multi-select of the email lists a compose goes to; the lists already attached start selected.
/// Done closes with true and <see cref="SelectedLists"/> in list order (empty detaches all).
/// </summary>
public partial class SendEmailComposeListPickerDialog : FluentWindow
{
    private readonly IReadOnlyList<EmailListEntity> _lists;

    public SendEmailComposeListPickerDialog(IEnumerable<EmailListEntity> lists, IEnumerable<int> attachedListIds)
    {
        _lists = lists.ToList();
        InitializeComponent();
        ListsBox.ItemsSource = _lists;
        // A set gives quick lookups. Ids not among the given lists are ignored, and a duplicated
        // id still selects its list only once.
        var attached = attachedListIds.ToHashSet();
        foreach (var list in _lists.Where(l => attached.Contains(l.Id)))
            ListsBox.SelectedItems.Add(list);
        EmptyText.Visibility = _lists.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        UpdateSelectionText();
    }

    public IReadOnlyList<EmailListEntity> SelectedLists { get; private set; } = [];

    private void ListsBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) =>
        UpdateSelectionText();

    private void UpdateSelectionText()
    {
        var count = ListsBox.SelectedItems.Count;
        // The singular form is used only for exactly one, so no selection reads "0 lists
        // selected".
        SelectionText.Text = count == 1 ? "1 list selected" : $"{count} lists selected";
    }

    private void Done_Click(object sender, RoutedEventArgs e)
    {
        // Filters the original list instead of copying SelectedItems, so the result keeps the
        // lists' given order rather than the order they were clicked.
        SelectedLists = _lists.Where(ListsBox.SelectedItems.Contains).ToList();
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
