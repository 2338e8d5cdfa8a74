/*
 * Shows one attendee's captured values as label/value rows and wires the page's back, edit,
 * qualification and delete actions. Show rebinds both the page and the field list from _attendee,
 * so it runs at construction and again after an edit hands back the saved entity. Every way out
 * (back, a delete here, or a delete done inside the edit dialog) goes through GoBack, which tries
 * the congress split view before shell navigation.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.Views.Congresses;

/// <summary>
/// One attendee of a congress: what was captured for them, with edit (the attendee form), the
/// congress's qualification form and delete.
/// </summary>
public partial class AttendeeDetailPage : Page
{
    /// <summary>
    /// _event stays fixed for the page's life. _attendee is replaced after a successful edit, so
    /// later edit, qualification and delete calls use the saved copy.
    /// </summary>
    private readonly EventEntity _event;
    private AttendeeEntity _attendee;

    public AttendeeDetailPage(AttendeeEntity attendee, EventEntity ev)
    {
        InitializeComponent();
        _attendee = attendee;
        _event = ev;
        // The qualification button shows only when the congress has a form id above zero; a null
        // or 0 id hides it.
        QualificationButton.Visibility = ev.FormId is > 0 ? Visibility.Visible : Visibility.Collapsed;
        Loaded += (_, _) => ScreenTracker.SetScreen(ScreenNames.Congresses);
        Show();
    }

    private void Show()
    {
        DataContext = _attendee;
        FieldList.ItemsSource = Fields(_attendee);
    }

    /// <summary>The captured values worth showing, in form order; empty ones are left out.</summary>
    private static List<KeyValuePair<string, string>> Fields(AttendeeEntity a)
    {
        // A non-blank free-text Address wins. Otherwise the non-blank parts are joined: Street1 "1
        // Main St", City "Boston" and Country "US" with the other parts blank give "1 Main St,
        // Boston, US".
        var address = !string.IsNullOrWhiteSpace(a.Address)
            ? a.Address
            : string.Join(", ", new[] { a.Street1, a.Street2, a.City, a.State, a.PostalCode, a.Country }
                .Where(part => !string.IsNullOrWhiteSpace(part)));
        // The array order is the display order. A null CheckedInAt gives a null value and so no
        // row; otherwise the time is shown in local time with the short "g" format.
        var rows = new (string Label, string? Value)[]
        {
            ("Email", a.Email),
            ("Mobile phone", a.MobilePhone),
            ("Work phone", a.Phone),
            ("Job title", a.Title),
            ("Company", a.Company),
            ("Industry", a.Industry),
            ("Degree", a.Degree),
            ("Designation", a.Designation),
            ("Specialty", a.Specialty),
            ("NPI", a.Npi),
            ("LinkedIn", a.LinkedinUrl),
            ("Address", address),
            ("Note", a.Note),
            ("Badge ID", a.BadgeId),
            ("Source", a.Source),
            ("CRM", a.CrmObjectType),
            ("Checked in", a.CheckedInAt?.ToLocalTime().ToString("g")),
            ("Added by", a.CreatedByUserName),
        };
        // Rows whose value is null, empty or whitespace are dropped, which is what lets the ! on
        // Value hold.
        return rows
            .Where(r => !string.IsNullOrWhiteSpace(r.Value))
            .Select(r => new KeyValuePair<string, string>(r.Label, r.Value!))
            .ToList();
    }

    private void Back_Click(object sender, RoutedEventArgs e) => GoBack();

    private void GoBack()
    {
        // Split-view back is tried first; shell back navigation runs only when that call returns
        // false.
        if (!CongressesSplitNavigation.TryGoBackAndRefreshList(this))
            ShellNavigation.TryGoBack(this, nameof(AttendeeDetailPage));
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AttendeeFormDialog(_event, _attendee) { Owner = Window.GetWindow(this) };
        // A true result that carries a SavedAttendee is an edit. The returned entity replaces
        // _attendee and the fields are rebuilt from it.
        if (dialog.ShowDialog() == true && dialog.SavedAttendee is { } saved)
        {
            _attendee = saved;
            Show();
        }
        else if (dialog.DialogResult == true)
            GoBack(); // deleted in the dialog
    }

    private void Qualification_Click(object sender, RoutedEventArgs e) =>
        CongressesSplitNavigation.PushOrNavigate(
            this,
            new AttendeeFormPage(_event, _attendee),
            $"eventId={_event.Id};attendeeId={_attendee.Id};from=AttendeeDetail");

    private async void Delete_Click(object sender, RoutedEventArgs e)
    {
        if (!await App.GetService<IAppDialogs>().ConfirmDeleteAttendeeAsync())
            return;
        // The bar is closed before the delete so an earlier failure message does not linger. On
        // success the page leaves; otherwise the bar reopens with the failure text.
        ErrorBar.IsOpen = false;
        if (await App.GetService<EventDataService>().DeleteAttendeeAsync(_event.Id, _attendee.Id))
        {
            GoBack();
            return;
        }
        ErrorBar.Message = "Failed to delete attendee.";
        ErrorBar.IsOpen = true;
    }
}
