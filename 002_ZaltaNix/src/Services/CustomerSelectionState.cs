namespace ZaltaNix.Services;

/// <summary>
/// Process-wide memory of the user's last CRM customer choice, read when deciding whether to ask
/// for a customer before a presentation session. Nothing is persisted: a restart, a team switch
/// or the developer "clear customer cache" action starts over.
/// </summary>
public static class CustomerSelectionState
{
    private static readonly object Gate = new();
    private static DateTime? _lastSelectionUtc;
    private static DateTime? _noCustomerUntilUtc;
    private static bool _deepLinkPreselection;

    /// <summary>When a customer was last chosen (picker, deep link or web bridge); null if never.</summary>
    public static DateTime? LastSelectionUtc
    {
        get { lock (Gate) return _lastSelectionUtc; }
    }

    /// <summary>Until when the user's "continue without a customer" choice holds; null if not made.</summary>
    public static DateTime? NoCustomerUntilUtc
    {
        get { lock (Gate) return _noCustomerUntilUtc; }
    }

    /// <summary>True while the customer in effect was set by an x-callback deep link.</summary>
    public static bool HasDeepLinkPreselection
    {
        get { lock (Gate) return _deepLinkPreselection; }
    }

    /// <summary>A customer was chosen; an earlier "no customer" choice no longer applies.</summary>
    public static void RecordSelection()
    {
        lock (Gate)
        {
            _lastSelectionUtc = DateTime.UtcNow;
            _noCustomerUntilUtc = null;
            _deepLinkPreselection = false;
        }
    }

    /// <summary>The customer came from a deep link, so the prompt need not ask for one.</summary>
    public static void RecordDeepLinkCrmPreselection()
    {
        lock (Gate)
        {
            _lastSelectionUtc = DateTime.UtcNow;
            _noCustomerUntilUtc = null;
            _deepLinkPreselection = true;
        }
    }

    /// <summary>The user skipped the picker; the choice holds for <paramref name="timeoutMinutes"/>.</summary>
    public static void RememberNoCustomerPreference(int timeoutMinutes)
    {
        lock (Gate)
        {
            _noCustomerUntilUtc = DateTime.UtcNow.AddMinutes(Math.Max(0, timeoutMinutes));
            _deepLinkPreselection = false;
        }
    }

    public static void Clear()
    {
        lock (Gate)
        {
            _lastSelectionUtc = null;
            _noCustomerUntilUtc = null;
            _deepLinkPreselection = false;
        }
    }
}
