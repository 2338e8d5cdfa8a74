using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Contracts;

namespace ZaltaNix.Models;

/// <summary>
/// Observable sort axis for <c>ContactsListWindow</c>. Re-selecting the same field
/// toggles ascending/descending; a different field switches the active field with
/// the given default direction. Persists each change to the
/// <c>UserContactSortField</c> / <c>UserContactSortAscending</c> keys.
///
/// <see cref="Summary"/> is re-announced on every <see cref="Set"/> so a bound
/// sort label stays current.
/// </summary>
public sealed partial class ContactsListSortState : ObservableObject
{
    private readonly ISettingsService _settings;
    private bool _ready;

    /// <summary>
    /// Defaults to the last-updated field, sorted descending. This matches the fallback used when
    /// the setting is missing or null.
    /// </summary>
    [ObservableProperty] private string _field = "UpdatedAt";
    [ObservableProperty] private bool _ascending;

    public ContactsListSortState(ISettingsService settings)
    {
        _settings = settings;
        // A stored null falls back to "UpdatedAt", so Field is never null and Summary's
        // ToLowerInvariant call cannot throw.
        Field = settings.GetValue("UserContactSortField", "UpdatedAt") ?? "UpdatedAt";
        Ascending = settings.GetValue("UserContactSortAscending", false);
        _ready = true;
    }

    /// <summary>
    /// Field is matched case-insensitively, and any unknown value shows as "Updated". For example,
    /// Field "CompanyName" with Ascending false gives "Company ↓".
    /// </summary>
    public string Summary => (Field.ToLowerInvariant() switch
    {
        "name" => "Name",
        "email" => "Email",
        "company" or "companyname" => "Company",
        "location" or "locality" => "Location",
        "designation" => "Designation",
        "specialty" => "Specialty",
        "leadsource" => "Lead Source",
        "npi" => "NPI",
        "level" => "Level",
        "tier" => "Tier",
        "segment" => "Segment",
        "lastcontacted" or "lastcontactedat" => "Last Contacted",
        "created" or "createdat" => "Created",
        _ => "Updated"
    }) + " " + (Ascending ? "↑" : "↓");

    /// <summary>Explicit set of field and direction.</summary>
    public void Set(string field, bool ascending)
    {
        // The field comparison ignores case, so "name" against "Name" with the same direction
        // returns early and keeps the old casing.
        var fieldChanged = !string.Equals(Field, field, StringComparison.OrdinalIgnoreCase);
        var directionChanged = Ascending != ascending;
        if (!fieldChanged && !directionChanged)
        {
            return;
        }

        // Changes are suppressed while both properties update, so the change callbacks don't each
        // persist a half-updated pair. A single Persist call then saves the field and direction
        // together.
        _ready = false;
        Field = field;
        Ascending = ascending;
        _ready = true;
        Persist();
        OnPropertyChanged(nameof(Summary));
    }

    /// <summary>Flip direction if the same field is re-selected, else switch to that field with its default.</summary>
    public void ToggleOrSet(string field, bool defaultAscending)
    {
        // Re-selecting the current field flips the direction; for example, Name ↑ becomes Name ↓.
        if (string.Equals(Field, field, StringComparison.OrdinalIgnoreCase))
        {
            Set(field, !Ascending);
            return;
        }

        Set(field, defaultAscending);
    }

    private void Persist()
    {
        if (!_ready)
        {
            return;
        }

        _ = _settings.SetValueAsync("UserContactSortField", Field);
        _ = _settings.SetValueAsync("UserContactSortAscending", Ascending);
    }

    partial void OnFieldChanged(string value)
    {
        OnPropertyChanged(nameof(Summary));
        Persist();
    }

    partial void OnAscendingChanged(bool value)
    {
        OnPropertyChanged(nameof(Summary));
        Persist();
    }
}
