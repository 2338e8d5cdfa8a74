namespace ZaltaNix.Helpers;

/// <summary>
/// The "require US state" team rule: a contact counts only when its country is the United States
/// and its state is a known US state or territory.
/// </summary>
public static class UserContactUsState
{
    /// <summary>"US", "usa" or "United States" in any case; blank is not.</summary>
    public static bool IsUnitedStates(string? country) =>
        string.Equals(CountryData.Resolve(country), "US", StringComparison.Ordinal);

    /// <summary>True for a US contact whose state resolves to a listed code, e.g. "ny" or "New York".</summary>
    public static bool IsSatisfied(string? country, string? state)
    {
        if (!IsUnitedStates(country))
            return false;
        var code = UsStateData.Resolve(state);
        return code.Length > 0 && UsStateData.AllStates.Any(s => s.Code == code);
    }

    /// <summary>
    /// Banner text naming the recipients that still need a US state; empty when there are none.
    /// Up to three addresses are listed, then a count of the rest.
    /// </summary>
    public static string AudienceMessage(IReadOnlyCollection<string>? emails)
    {
        var list = emails?.Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim()).ToList() ?? [];
        if (list.Count == 0)
            return string.Empty;
        if (list.Count == 1)
            return $"Add a US state for {list[0]} before sending.";

        var shown = string.Join(", ", list.Take(3));
        var more = list.Count > 3 ? $" and {list.Count - 3} more" : string.Empty;
        return $"Add a US state for {list.Count} recipients before sending: {shown}{more}.";
    }
}
