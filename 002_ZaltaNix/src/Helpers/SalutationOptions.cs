namespace ZaltaNix.Helpers;

/// <summary>Shared salutation dropdown source (Edit Customer, Add Customer).</summary>
public static class SalutationOptions
{
    /// <summary>Picker values as the API expects them. The API also carries "Rev." and
    /// "Hon." — the pickers stay a fixed six, but a stored value must never render as blank
    /// just because the pick list doesn't carry it.</summary>
    public static readonly IReadOnlyList<string> Picker = ["Dr.", "Mr.", "Ms.", "Mrs.", "Miss", "Prof."];

    /// <summary>Further valid <c>customer</c>/<c>user_contact</c> salutation values; "" = not set.</summary>
    private static readonly HashSet<string> ExtraValid = new(StringComparer.Ordinal) { "Rev.", "Hon.", "" };

    public static bool IsValid(string? value)
    {
        // Null counts as "", which is valid (not set); surrounding spaces are ignored before
        // matching.
        var v = value?.Trim() ?? "";
        return Picker.Contains(v) || ExtraValid.Contains(v);
    }

    /// <summary>The pickers' item order for previous value <paramref name="current"/>:
    /// the standard six, preceded by the stored value ONLY when a valid server value has no
    /// picker slot (Rev./Hon.) — so a stored value is always visible rather than blank.
    /// Empty or invalid stored values fall back to the six. This allocates a fresh list per
    /// call for the extended case, so consumers should memoise.</summary>
    public static IReadOnlyList<string> PickerFor(string? current)
    {
        var v = current?.Trim() ?? "";
        // Blank or already-listed values reuse the shared list, with no allocation.
        if (v.Length == 0 || Picker.Contains(v)) return Picker;
        // Unknown values are not shown; the picker stays the standard six.
        if (!ExtraValid.Contains(v)) return Picker;
        // Example: "Rev." gives Rev., Dr., Mr., Ms., Mrs., Miss, Prof.
        var list = new List<string>(Picker.Count + 1) { v };
        list.AddRange(Picker);
        return list;
    }
}
