using System.Collections.Frozen;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
/// Shared logic for the salutation picker: grouping by locale, the pinned current row, filtering,
/// the suffix rule, and the formal preview. <see cref="HeaderOrder"/> orders the section headers.
/// </summary>
public static class ContactSalutationMenu
{
    // Section headers use display names per locale. Unknown locales fall back to the raw locale code.
    private static readonly FrozenSet<string> SuffixLocales = new[] { "ja", "ko", "zh-Hans", "zh-Hant" }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Keys are lower case, but the case-insensitive lookup also matches stored codes such as
    /// "zh-Hans" or "pt-BR".
    /// </summary>
    private static readonly FrozenDictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["en"] = "English",
        ["da"] = "Danish",
        ["nl"] = "Dutch",
        ["fr"] = "French",
        ["fr-ca"] = "French (Canada)",
        ["de"] = "German",
        ["hi"] = "Hindi",
        ["it"] = "Italian",
        ["ja"] = "Japanese",
        ["ko"] = "Korean",
        ["pl"] = "Polish",
        ["pt"] = "Portuguese",
        ["pt-br"] = "Portuguese (Brazil)",
        ["es"] = "Spanish",
        ["es-419"] = "Spanish (Latin America)",
        ["zh-hans"] = "Chinese (Simplified)",
        ["zh-hant"] = "Chinese (Traditional)",
    }.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A fixed en-US comparer keeps section order the same whatever the machine culture is.
    /// </summary>
    private static readonly StringComparer HeaderOrder =
        StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo("en-US"), ignoreCase: true);

    /// <summary>One selectable row; <see cref="Locale"/> is the stored locale of the section the row belongs to.</summary>
    public sealed record Row(string Locale, string Value, bool IsPinned);

    /// <summary>Header is the stored locale rewritten through the display-name table (unknown locales pass through raw); blank locales normalise to <c>en</c>.</summary>
    public sealed record Section(string Locale, string Header, IReadOnlyList<Row> Rows);

    /// <summary>
    /// Groups catalog rows by locale and orders sections: the user's own locale first (falling
    /// back to <c>en</c> when the catalog lacks that locale, and to the English picker
    /// salutations when there is no <c>en</c> group either or no catalog at all), every other
    /// locale after it sorted by <see cref="HeaderOrder"/>. A non-blank <paramref name="current"/>
    /// that isn't already in the user's section is pinned at its top so it stays selectable;
    /// blank input produces no pin.
    /// </summary>
    public static IReadOnlyList<Section> Sections(
        IReadOnlyList<ContactSalutationEntity> rows,
        string? userLocale,
        string? current)
    {
        // An empty catalog shows only the English picker salutations.
        var groups = rows.Count == 0
            ? new Dictionary<string, LocaleGroup>(StringComparer.OrdinalIgnoreCase) { ["en"] = new LocaleGroup("en", EnglishFallback()) }
            : Group(rows);
        var userLocaleKey = Normalize(userLocale);
        // If neither the user's locale nor en exists, an English fallback group is added so the
        // first section always exists and can take the pin.
        if (!groups.TryGetValue(userLocaleKey, out var userGroup) && !groups.TryGetValue("en", out userGroup))
        {
            userGroup = new LocaleGroup("en", EnglishFallback());
            groups["en"] = userGroup;
        }

        // Pinning must come before sections are built so the pinned row lands first in the user's
        // section.
        PinCurrent(current, userGroup);

        var otherKeys = new List<string>(groups.Count);
        foreach (var key in groups.Keys)
        {
            if (!string.Equals(key, userGroup.StoredLocale, StringComparison.OrdinalIgnoreCase))
            {
                otherKeys.Add(key);
            }
        }
        // Sorted by the displayed header, not the code, so "de" (German) sorts after "fr"
        // (French).
        otherKeys.Sort((left, right) => HeaderOrder.Compare(HeaderFor(groups[left].StoredLocale), HeaderFor(groups[right].StoredLocale)));

        var sections = new List<Section>(otherKeys.Count + 1);
        AddSection(sections, userGroup);
        foreach (var key in otherKeys)
        {
            AddSection(sections, groups[key]);
        }
        return sections;
    }

    /// <summary>
    /// Keeps rows whose value contains the trimmed <paramref name="query"/> (culture-aware,
    /// case-insensitive), then drops headers with no matching rows; a blank query returns
    /// <paramref name="sections"/> unchanged.
    /// </summary>
    public static IReadOnlyList<Section> Filtering(IReadOnlyList<Section> sections, string query)
    {
        var trimmedQuery = query.Trim();
        if (trimmedQuery.Length == 0)
        {
            return sections;
        }

        var filtered = new List<Section>(sections.Count);
        foreach (var section in sections)
        {
            List<Row>? matching = null;
            foreach (var row in section.Rows)
            {
                // Matching follows the current UI culture, so results can differ between machines
                // with different culture settings.
                if (row.Value.Contains(trimmedQuery, StringComparison.CurrentCultureIgnoreCase))
                {
                    matching ??= new List<Row>();
                    matching.Add(row);
                }
            }
            if (matching != null)
            {
                filtered.Add(new Section(section.Locale, section.Header, matching));
            }
        }
        return filtered;
    }

    /// <summary>
    /// The row whose value matches the trimmed <paramref name="current"/>, searching sections in
    /// order (the user's locale first, then the rest by <see cref="HeaderOrder"/>); null for
    /// blank current or no match.
    /// </summary>
    public static Row? SelectedRow(IReadOnlyList<Section> sections, string? current)
    {
        if (string.IsNullOrWhiteSpace(current))
        {
            return null;
        }
        var trimmed = current.Trim();
        // The user's section is searched first so a value present in several locales resolves to
        // the user's own row.
        if (sections.Count > 0)
        {
            foreach (var row in sections[0].Rows)
            {
                if (row.Value == trimmed)
                {
                    return row;
                }
            }
        }
        for (var i = 1; i < sections.Count; i++)
        {
            foreach (var row in sections[i].Rows)
            {
                if (row.Value == trimmed)
                {
                    return row;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A salutation is a suffix when a catalog row with the same trimmed value is stored under one
    /// of the suffix-position locales; locale matching is case-insensitive because the catalog
    /// does not normalise casing.
    /// </summary>
    public static bool IsSuffix(string title, IReadOnlyList<ContactSalutationEntity> rows)
    {
        var trimmed = title.Trim();
        if (trimmed.Length == 0)
        {
            return false;
        }
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // Value comparison is exact and case-sensitive; only locale lookup ignores case.
            if (row.Value == trimmed && SuffixLocales.Contains(row.Locale))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Formal (non-informal greeting) preview: blank salutations degrade to the bare
    /// first/last join; a blank result or a blank last name with a salutation falls back to the
    /// "Dr. Smith" example so the field never shows a blank preview while typing; suffix
    /// salutations are appended to the last name without a space; everything else prefixes with a space.
    /// </summary>
    public static string FormalPreview(string salutation, string firstName, string lastName, bool isSuffix)
    {
        // Inputs are compared by length without trimming, so whitespace-only names count as
        // filled.
        if (salutation.Length == 0)
        {
            if (firstName.Length == 0)
            {
                return lastName.Length == 0 ? "Dr. Smith" : lastName;
            }
            return lastName.Length == 0 ? firstName : firstName + " " + lastName;
        }
        if (lastName.Length == 0)
        {
            return "Dr. Smith";
        }
        // With isSuffix, "Tanaka" and "様" give "Tanaka様"; otherwise "Dr." and "Smith" give "Dr.
        // Smith".
        return isSuffix ? lastName + salutation : salutation + " " + lastName;
    }

    private sealed class LocaleGroup
    {
        public LocaleGroup(string storedLocale, List<StoredSalutation> salutations)
        {
            StoredLocale = storedLocale;
            Salutations = salutations;
        }

        public string StoredLocale { get; }

        public List<StoredSalutation> Salutations { get; }
    }

    private readonly record struct StoredSalutation(string Value, int Position, bool IsPinned);

    private static Dictionary<string, LocaleGroup> Group(IReadOnlyList<ContactSalutationEntity> rows)
    {
        var groups = new Dictionary<string, LocaleGroup>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows)
        {
            // Blank locales group under "en", and case-insensitive keys merge "EN" with "en"; the
            // first spelling seen becomes the stored locale.
            var key = Normalize(row.Locale);
            if (!groups.TryGetValue(key, out var group))
            {
                group = new LocaleGroup(key, new List<StoredSalutation>());
                groups[key] = group;
            }
            group.Salutations.Add(new StoredSalutation(row.Value, row.Position, false));
        }
        foreach (var group in groups.Values)
        {
            // Restores payload order, since catalog rows may arrive in any order.
            group.Salutations.Sort((left, right) => left.Position.CompareTo(right.Position));
        }
        return groups;
    }

    // The picker salutations, used as the English group when the catalog has none.
    private static List<StoredSalutation> EnglishFallback()
    {
        var picker = SalutationOptions.Picker;
        var salutations = new List<StoredSalutation>(picker.Count);
        for (var i = 0; i < picker.Count; i++)
        {
            salutations.Add(new StoredSalutation(picker[i], i, false));
        }
        return salutations;
    }

    private static void PinCurrent(string? current, LocaleGroup group)
    {
        var value = current?.Trim() ?? "";
        if (value.Length == 0)
        {
            return;
        }
        foreach (var salutation in group.Salutations)
        {
            if (salutation.Value == value)
            {
                return; // already present in the user's locale as a regular row
            }
        }
        // The pinned row goes at index 0 with position 0; ordering is not re-sorted after this, so
        // it stays on top.
        group.Salutations.Insert(0, new StoredSalutation(value, 0, true));
    }

    private static void AddSection(List<Section> sections, LocaleGroup group)
    {
        // A group with no salutations produces no section, so no empty header is shown.
        if (group.Salutations.Count == 0)
        {
            return;
        }
        var rows = new List<Row>(group.Salutations.Count);
        foreach (var salutation in group.Salutations)
        {
            rows.Add(new Row(group.StoredLocale, salutation.Value, salutation.IsPinned));
        }
        sections.Add(new Section(group.StoredLocale, HeaderFor(group.StoredLocale), rows));
    }

    private static string HeaderFor(string stored) => Headers.TryGetValue(stored, out var header) ? header : stored;

    private static string Normalize(string? locale)
    {
        var trimmed = locale?.Trim() ?? "";
        // Null or blank locale is treated as English.
        return trimmed.Length == 0 ? "en" : trimmed;
    }
}
