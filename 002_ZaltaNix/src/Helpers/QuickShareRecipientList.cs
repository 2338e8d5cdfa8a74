using System.Collections.ObjectModel;

namespace ZaltaNix.Helpers;

/// <summary>
/// Ordered address-only recipient model behind the Quick Share selected-customers list.
/// The stable QR row never lives here; callers decide whether its present address should
/// be removable.
/// </summary>
public sealed class QuickShareRecipientList
{
    private static readonly StringComparer EmailComparer = StringComparer.OrdinalIgnoreCase;

    public sealed class Row
    {
        public Row(string email)
        {
            Email = email;
            RemoveName = "Remove " + email;
        }

        public string Email { get; }
        public string RemoveName { get; }
    }

    private readonly ObservableCollection<Row> _rows = new();

    public int Count => _rows.Count;
    public ObservableCollection<Row> Rows => _rows;

    public static bool SameEmail(string? left, string? right)
    {
        // Null or blank on either side never matches, even when both sides are blank.
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right)) return false;
        return EmailComparer.Equals(left.Trim(), right.Trim());
    }

    public bool Contains(string? email) => IndexOf(email) >= 0;

    public bool Add(string? email)
    {
        if (string.IsNullOrWhiteSpace(email)) return false;
        var normalized = email.Trim();
        // A duplicate returns false, so callers can tell an ignored add from a new row.
        if (IndexOf(normalized) >= 0) return false;
        _rows.Add(new Row(normalized));
        return true;
    }

    public void Remove(string? email)
    {
        var index = IndexOf(email);
        if (index >= 0) _rows.RemoveAt(index);
    }

    /// <summary>
    /// Appends without clearing the destination, so whatever it already held stays ahead of these
    /// addresses.
    /// </summary>
    public void CopyEmails(List<string> destination)
    {
        foreach (var row in _rows)
            destination.Add(row.Email);
    }

    private int IndexOf(string? email)
    {
        if (string.IsNullOrWhiteSpace(email)) return -1;
        var normalized = email.Trim();
        for (var index = 0; index < _rows.Count; index++)
        {
            if (EmailComparer.Equals(_rows[index].Email, normalized)) return index;
        }
        return -1;
    }
}
