/*
 * A modal list of presentations by id and name. Clicking one stores its id in SelectedId, sets
 * DialogResult to true and closes the window. This click handler is the only place that sets
 * DialogResult.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Messaging;

public sealed partial class PresentationPickerDialog : FluentWindow
{
    public int? SelectedId { get; private set; }

    public PresentationPickerDialog(IReadOnlyList<(int Id, string Name)> presentations)
    {
        InitializeComponent();
        PresentationList.ItemsSource = presentations
            .Select(p => new PresentationChoice(p.Id, p.Name))
            .ToList();
    }

    private void PresentationList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // A click with nothing selected, such as on empty space, leaves the dialog open.
        if (PresentationList.SelectedItem is not PresentationChoice choice)
            return;

        SelectedId = choice.Id;
        DialogResult = true;
        Close();
    }

    private sealed record PresentationChoice(int Id, string? Name);
}
