namespace ZaltaNix.Helpers;

/// <summary>Display strings for managed contact rows (initials, name fallback, locality).</summary>
public static class ContactDisplayFormatting
{
    /// <summary>
    /// Display name: <c>name</c> when non-blank, else <c>email</c> when non-blank, else <c>Unknown</c>.
    /// </summary>
    public static string DisplayName(string? name, string? email)
    {
        if (!string.IsNullOrWhiteSpace(name))
        {
            return name.Trim();
        }
        else if (!string.IsNullOrWhiteSpace(email))
        {
            return email.Trim();
        }
        else
        {
            // Whitespace-only name and email both count as missing here.
            return "Unknown";
        }
    }

    /// <summary>
    /// Locality + area joined with a comma and space, omitting empty parts.
    /// </summary>
    public static string FormatLocation(string? locality, string? area)
    {
        var hasLocality = !string.IsNullOrWhiteSpace(locality);
        var hasArea = !string.IsNullOrWhiteSpace(area);
        if (hasLocality && hasArea)
        {
            // "Oslo" and "Viken" give "Oslo, Viken"; whitespace-only parts count as missing.
            return locality!.Trim() + ", " + area!.Trim();
        }
        else if (hasLocality)
        {
            return locality!.Trim();
        }
        else if (hasArea)
        {
            return area!.Trim();
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Two-letter (or single-letter) initials from a display title for the contact avatar, with a
    /// <c>?</c> placeholder when the title is blank (a11y: never announce an empty avatar).
    /// </summary>
    public static string Initials(string? displayName)
    {
        if (string.IsNullOrWhiteSpace(displayName))
        {
            return "?";
        }

        // Trimming the span lets span[1] below be the second real character of the first word.
        var span = displayName.AsSpan().Trim();
        if (span.IsEmpty)
        {
            return "?";
        }

        // Walk the title one whitespace-separated word at a time, upcasing as we go and keeping
        // only the first two initials ("Jane Doe" → "JD"); a single word of two or more letters
        // uses its first two letters ("madonna" → "MA").
        char first = '\0', second = '\0';
        var count = 0;
        // True while inside a word, so only the first non-space character of each word is taken.
        var atWordStart = false;
        foreach (var ch in span)
        {
            if (char.IsWhiteSpace(ch))
            {
                atWordStart = false;
                continue;
            }
            if (atWordStart)
            {
                continue; // not the first character of its word
            }
            atWordStart = true;
            if (count == 0)
            {
                first = char.ToUpperInvariant(ch);
                count = 1;
            }
            else
            {
                second = char.ToUpperInvariant(ch);
                count = 2;
                break; // two initials is all we keep; no need to scan further
            }
        }

        return count switch
        {
            2 => string.Create(2, (first, second), static (dest, state) =>
            {
                dest[0] = state.first;
                dest[1] = state.second;
            }),
            1 => span.Length >= 2 && !char.IsWhiteSpace(span[1])
                ? string.Create(2, (first, char.ToUpperInvariant(span[1])), static (dest, state) =>
                {
                    dest[0] = state.Item1;
                    dest[1] = state.Item2;
                })
                : first.ToString(),
            _ => "?",
        };
    }
}
