/*
 * Compares each contact field as read from a card photo by OCR with the person record from the
 * data partner, both found in a ScannedContactResponse. GetSides pulls the two trimmed values for
 * one key, and the other checks build on it. Detect keeps only the fields where both sides are
 * present and differ. FilledFromPartnerValue takes that result and returns the partner value where
 * OCR found nothing. The other helpers read confidence scores, suggested-source hints, evidence
 * codes and match status from the same response to label the review UI, and the class keeps no
 * state between calls.
 */
namespace ZaltaNix.Helpers;

public sealed record ContactScannerFieldDivergence(
    ContactScannerFieldKey Key,
    string Label,
    string OcrValue,
    string ApolloValue);

public static class ContactScannerFieldDivergenceDetector
{
    /// <summary>
    /// The fields Detect walks, in this order; a key left out of this array is never checked for
    /// divergence, even though GetSides can read it.
    /// </summary>
    public static readonly ContactScannerFieldKey[] AllKeys =
    {
        ContactScannerFieldKey.Name,
        ContactScannerFieldKey.JobTitle,
        ContactScannerFieldKey.CompanyName,
        ContactScannerFieldKey.Email,
        ContactScannerFieldKey.Phone,
        ContactScannerFieldKey.LinkedinUrl,
        ContactScannerFieldKey.Address,
    };

    public static string DisplayLabel(ContactScannerFieldKey key) => key switch
    {
        ContactScannerFieldKey.Name => "Display Name",
        ContactScannerFieldKey.JobTitle => "Job Title",
        ContactScannerFieldKey.CompanyName => "Company",
        ContactScannerFieldKey.Email => "Email",
        ContactScannerFieldKey.Phone => "Phone",
        ContactScannerFieldKey.LinkedinUrl => "LinkedIn",
        ContactScannerFieldKey.Address => "Address",
        _ => key.ToString(),
    };

    /// <summary>
    /// These snake_case names are the keys looked up in dto.Suggested by DefaultSource and
    /// EvidenceCaption, so they must match what the API sends; keys not listed fall back to the
    /// enum name in lower case.
    /// </summary>
    public static string ToApiFieldName(ContactScannerFieldKey key) => key switch
    {
        ContactScannerFieldKey.Name => "display_name",
        ContactScannerFieldKey.JobTitle => "job_title",
        ContactScannerFieldKey.CompanyName => "company_name",
        ContactScannerFieldKey.Email => "email",
        ContactScannerFieldKey.Phone => "phone",
        ContactScannerFieldKey.LinkedinUrl => "linkedin_url",
        ContactScannerFieldKey.Address => "address",
        _ => key.ToString().ToLowerInvariant(),
    };


    /// <summary>
    /// Returns (ocr, partner), where each side is null when absent or blank and trimmed otherwise;
    /// when several signal names are given, the first non-blank one wins.
    /// </summary>
    public static (string? OcrValue, string? ApolloValue) GetSides(
        ZaltaNix.Models.Responses.ScannedContactResponse? dto,
        ContactScannerFieldKey key)
    {
        if (dto == null)
            return (null, null);

        var signals = dto.Ocr?.PersonSignals;
        var person = dto.Apollo?.Person;

        // For Name, OCR first_name " Ana " and last_name "Ruiz" give "Ana Ruiz", while the partner
        // side prefers the full Name and only joins FirstName and LastName when it is blank. For
        // Address, OCR address1 "1 Main St" and city "Leeds" give "1 Main St, Leeds"; location is
        // used only when every address part is blank.
        return key switch
        {
            ContactScannerFieldKey.Name => (
                JoinName(GetSignal(signals, "first_name"), GetSignal(signals, "last_name")),
                Normalize(person?.Name) ?? JoinName(person?.FirstName, person?.LastName)),
            ContactScannerFieldKey.JobTitle => (
                GetSignal(signals, "job_title", "title"),
                Normalize(person?.Title)),
            ContactScannerFieldKey.CompanyName => (
                GetSignal(signals, "company_name", "company"),
                Normalize(person?.ResolvedCompanyName)),
            ContactScannerFieldKey.Email => (
                GetSignal(signals, "email"),
                Normalize(person?.Email)),
            ContactScannerFieldKey.Phone => (
                GetSignal(signals, "phone", "mobile_phone"),
                Normalize(person?.Phone)),
            ContactScannerFieldKey.LinkedinUrl => (
                GetSignal(signals, "linkedin_url"),
                Normalize(person?.LinkedinUrl)),
            ContactScannerFieldKey.Address => (
                JoinAddress(GetSignal(signals, "address1") ?? GetSignal(signals, "address"), GetSignal(signals, "address2"), GetSignal(signals, "city"), GetSignal(signals, "state"), GetSignal(signals, "zip"), GetSignal(signals, "country"))
                    ?? GetSignal(signals, "location"),
                Normalize(person?.FormattedAddress)
                    ?? JoinAddress(person?.StreetAddress, person?.City, person?.State, person?.PostalCode, person?.Country)),
            _ => (null, null),
        };
    }

    /// <summary>
    /// The result is never null, and it holds an entry only for keys where both sides have a value
    /// and they differ.
    /// </summary>
    public static IReadOnlyDictionary<ContactScannerFieldKey, ContactScannerFieldDivergence> Detect(
        ZaltaNix.Models.Responses.ScannedContactResponse? dto)
    {
        var result = new Dictionary<ContactScannerFieldKey, ContactScannerFieldDivergence>();
        if (dto == null)
            return result;

        foreach (var key in AllKeys)
        {
            var (ocr, apollo) = GetSides(dto, key);
            // A field missing on either side is not a divergence; FilledFromPartnerValue handles
            // the case where only the partner has it.
            if (ocr == null || apollo == null)
                continue;
            // The comparison ignores only case, so "Acme Inc" and "ACME INC" agree, but "Acme
            // Inc." and "Acme Inc" still diverge.
            if (string.Equals(ocr, apollo, StringComparison.OrdinalIgnoreCase))
                continue;

            result[key] = new ContactScannerFieldDivergence(
                key,
                DisplayLabel(key),
                ocr,
                apollo);
        }

        return result;
    }

    /// <summary>
    /// Returns the partner value only when the field is not divergent and OCR produced nothing; it
    /// also returns null when neither side has a value.
    /// </summary>
    public static string? FilledFromPartnerValue(
        ZaltaNix.Models.Responses.ScannedContactResponse? dto,
        ContactScannerFieldKey key,
        IReadOnlyDictionary<ContactScannerFieldKey, ContactScannerFieldDivergence> divergences)
    {
        // A divergent key always has both sides present, so this check spares the GetSides call
        // for fields that can never qualify.
        if (dto == null || divergences.ContainsKey(key))
            return null;

        var (ocr, apollo) = GetSides(dto, key);
        if (ocr != null)
            return null;
        return apollo;
    }

    /// <summary>
    /// True when any OCR confidence entry mapped to the key is below 0.7; missing entries are
    /// ignored, so with no FieldConfidence at all the answer is false.
    /// </summary>
    public static bool IsLowOcrConfidence(
        ZaltaNix.Models.Responses.ScannedContactResponse? dto,
        ContactScannerFieldKey key)
    {
        var conf = dto?.Ocr?.FieldConfidence;
        if (conf == null)
            return false;

        var names = key switch
        {
            ContactScannerFieldKey.Name => new[] { "first_name", "last_name", "display_name", "name" },
            ContactScannerFieldKey.JobTitle => new[] { "job_title", "title" },
            ContactScannerFieldKey.CompanyName => new[] { "company_name", "company" },
            ContactScannerFieldKey.Email => new[] { "email" },
            ContactScannerFieldKey.Phone => new[] { "phone", "mobile_phone" },
            ContactScannerFieldKey.LinkedinUrl => new[] { "linkedin_url" },
            ContactScannerFieldKey.Address => new[] { "address", "address1", "location" },
            _ => Array.Empty<string>(),
        };

        // The check is strict: 0.7 is not low. For Name, first_name 0.9 with last_name 0.65 gives
        // true.
        return names.Any(n => conf.TryGetValue(n, out var c) && c < 0.7d);
    }

    /// <summary>
    /// Picks the side to preselect. For Name, the first_name suggestion is checked first, then
    /// last_name, then display_name, and the first one with a recognised source wins. Anything else
    /// falls back to OCR.
    /// </summary>
    public static ContactScannerFieldSource DefaultSource(
        ZaltaNix.Models.Responses.ScannedContactResponse? dto,
        ContactScannerFieldKey key)
    {
        if (key == ContactScannerFieldKey.Name)
        {
            if (TrySuggestedSource(dto, "first_name", out var first))
                return first;
            if (TrySuggestedSource(dto, "last_name", out var last))
                return last;
        }

        if (TrySuggestedSource(dto, ToApiFieldName(key), out var source))
            return source;

        return ContactScannerFieldSource.Ocr;
    }

    /// <summary>
    /// Returns true only for a recognised source string; on false, source is left as OCR so the
    /// caller can go on to the next key.
    /// </summary>
    private static bool TrySuggestedSource(
        ZaltaNix.Models.Responses.ScannedContactResponse? dto,
        string apiKey,
        out ContactScannerFieldSource source)
    {
        source = ContactScannerFieldSource.Ocr;
        if (dto?.Suggested == null ||
            !dto.Suggested.TryGetValue(apiKey, out var suggestion) ||
            string.IsNullOrWhiteSpace(suggestion.Source))
            return false;

        // Trimming and lower-casing let values such as " Partner " match.
        var normalized = suggestion.Source.Trim().ToLowerInvariant();
        if (normalized is "apollo" or "partner" or "data_partner" or "data-partner")
        {
            source = ContactScannerFieldSource.Apollo;
            return true;
        }

        if (normalized == "ocr")
        {
            source = ContactScannerFieldSource.Ocr;
            return true;
        }

        // An unrecognised source returns false instead of picking OCR, so DefaultSource goes on to
        // try the next name.
        return false;
    }

    /// <summary>
    /// For Name this reads the display_name suggestion; NameSplitEvidenceCaption covers first_name
    /// and last_name.
    /// </summary>
    public static string? EvidenceCaption(
        ZaltaNix.Models.Responses.ScannedContactResponse? dto,
        ContactScannerFieldKey key)
    {
        if (dto?.Suggested == null ||
            !dto.Suggested.TryGetValue(ToApiFieldName(key), out var suggestion))
            return null;

        return MapEvidence(suggestion.Evidence);
    }

    /// <summary>
    /// Builds one caption from the first_name and last_name suggestions. For example, source "ocr"
    /// with evidence "no_history_match" gives "first name: No matching past employer found in data
    /// partner records (photo)". A last_name from "partner" with no evidence gives "last name: from
    /// data partners", and the two parts are joined with " · ".
    /// </summary>
    public static string? NameSplitEvidenceCaption(
        ZaltaNix.Models.Responses.ScannedContactResponse? dto)
    {
        if (dto?.Suggested == null)
            return null;

        static string? Fragment(string apiKey, ZaltaNix.Models.Responses.ScannedContactResponse dto)
        {
            // Suggested has already been checked for null before this local function is called.
            if (!dto.Suggested!.TryGetValue(apiKey, out var s))
                return null;

            var source = s.Source?.Trim().ToLowerInvariant();
            var evidence = MapEvidence(s.Evidence);
            if (string.IsNullOrWhiteSpace(evidence) && string.IsNullOrWhiteSpace(source))
                return null;

            // Sources that are not recognised are shown as their lower-cased text.
            var origin = source switch
            {
                "ocr" => "photo",
                "apollo" or "partner" or "data_partner" or "data-partner" => "data partners",
                _ => source,
            };

            if (!string.IsNullOrWhiteSpace(evidence) && !string.IsNullOrWhiteSpace(origin))
                return $"{apiKey.Replace('_', ' ')}: {evidence} ({origin})";
            if (!string.IsNullOrWhiteSpace(evidence))
                return $"{apiKey.Replace('_', ' ')}: {evidence}";
            if (!string.IsNullOrWhiteSpace(origin))
                return $"{apiKey.Replace('_', ' ')}: from {origin}";
            return null;
        }

        var first = Fragment("first_name", dto);
        var last = Fragment("last_name", dto);
        if (first == null && last == null)
            return null;
        if (first == null)
            return last;
        if (last == null)
            return first;
        return first + " · " + last;
    }

    /// <summary>
    /// True only when the status is ambiguous or possible and the partner returned more than one
    /// candidate. The top-level MatchStatus takes precedence over the partner's own status.
    /// </summary>
    public static bool HasAmbiguousCandidates(ZaltaNix.Models.Responses.ScannedContactResponse? dto)
    {
        if (dto == null)
            return false;

        // With no status on either object, this becomes "" and the method returns false.
        var status = (dto.MatchStatus ?? dto.Apollo?.MatchStatus ?? "").Trim().ToLowerInvariant();
        if (status is not ("ambiguous" or "possible"))
            return false;

        var candidates = dto.Apollo?.Candidates;
        return candidates is { Count: > 1 };
    }

    /// <summary>
    /// Turns the two known evidence codes into sentences and returns any other text trimmed; blank
    /// input gives null.
    /// </summary>
    private static string? MapEvidence(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        return raw.Trim() switch
        {
            "no_history_match" => "No matching past employer found in data partner records",
            "ocr_matches_past_employment_history_entry" => "Matches a past employer in data partner records",
            _ => raw.Trim(),
        };
    }

    /// <summary>
    /// Example: job_title " " and title "CTO" give "CTO", because blank values are skipped rather
    /// than returned.
    /// </summary>
    private static string? GetSignal(
        Dictionary<string, string>? signals,
        params string[] names)
    {
        if (signals == null)
            return null;

        foreach (var name in names)
        {
            if (signals.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value))
                return value.Trim();
        }

        return null;
    }

    private static string? Normalize(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Blank parts are dropped so no double spaces appear. When every part is blank it returns
    /// null, which lets the ?? fallbacks in GetSides take over.
    /// </summary>
    private static string? JoinName(params string?[] parts)
    {
        var trimmed = parts
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(p => p!.Trim())
            .ToList();
        return trimmed.Count == 0 ? null : string.Join(" ", trimmed);
    }

    /// <summary>
    /// Same as JoinName but joins with ", ", so missing parts leave no empty commas.
    /// </summary>
    private static string? JoinAddress(params string?[] parts)
    {
        var trimmed = parts
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(p => p!.Trim())
            .ToList();
        return trimmed.Count == 0 ? null : string.Join(", ", trimmed);
    }
}
