/*
 * Lists one or more attendee lines in a dialog. When a callback is supplied, the user can open an
 * attendee by clicking a row or pressing Enter, provided the row carries an attendee id. An empty
 * list shows an empty-state bar in place of the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ZaltaNix.Views.Congresses
{
    /// <summary>
    /// Really Simple Dialog to Show a list of One or More Attendees
    /// and Drill into their Name.
    /// </summary>
    public sealed partial class FormResponseDrillDownDialog
    {
        private readonly System.Action<string> _openAttendee;

        /// <summary>
        /// Forwards to the main constructor with a null id for every line and no callback, so these
        /// rows can never be opened.
        /// </summary>
        public FormResponseDrillDownDialog(string title, string subtitle, IEnumerable<string> lines)
            : this(title, subtitle, lines.Select(l => (l, (string)null)), null)
        {
        }

        public FormResponseDrillDownDialog(string title, string subtitle,
            IEnumerable<(string Display, string AttendeeId)> rows, System.Action<string> openAttendee = null)
        {
            InitializeComponent();
            _openAttendee = openAttendee;

            DialogTitleBar.Title = title;
            Title = title;
            SubtitleText.Text = subtitle ?? "";
            SubtitleText.Visibility = string.IsNullOrWhiteSpace(subtitle) ? Visibility.Collapsed : Visibility.Visible;

            foreach (var (text, attendeeId) in rows)
            {
                // Blank or whitespace display text is shown as "(Unknown)". A null attendee id is
                // kept and only blocks opening that row.
                NamesList.Items.Add(new DrillDownRow
                {
                    Text = string.IsNullOrWhiteSpace(text) ? "(Unknown)" : text, AttendeeId = attendeeId
                });
            }

            // With no rows at all, the bar replaces the list, so the dialog never shows an empty
            // list.
            if (NamesList.Items.Count == 0)
            {
                EmptyBar.IsOpen = true;
                EmptyBar.Visibility = Visibility.Visible;
                NamesList.Visibility = Visibility.Collapsed;
            }

            // Click and Enter handlers, and the hand cursor, are only attached when there is
            // somewhere to navigate.
            if (_openAttendee != null)
            {
                NamesList.MouseLeftButtonUp += NamesList_MouseLeftButtonUp;
                NamesList.PreviewKeyDown += NamesList_PreviewKeyDown;
                NamesList.Cursor = Cursors.Hand;
            }
        }

        private void NamesList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => TryOpenSelected();

        private void NamesList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TryOpenSelected();
                // Marks Enter as handled even when the selected row has no id, so the key does
                // nothing else in the list.
                e.Handled = true;
            }
        }

        private void TryOpenSelected()
        {
            if (_openAttendee == null) return;
            // Needs a selected row whose id is non-null and at least one character long. A row
            // with a null or empty id is ignored silently.
            if (NamesList.SelectedItem is not DrillDownRow { AttendeeId: { Length: > 0 } id }) return;

            // The callback runs before the dialog closes, so the attendee view opens while this
            // window still exists.
            _openAttendee(id);
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private sealed class DrillDownRow
        {
            public required string Text { get; init; }
            public string AttendeeId { get; init; }

            public override string ToString() => Text;
        }
    }
}
