using System.Text;

namespace ZaltaNix.Helpers;

/// <summary>Builds FTS5 MATCH expressions from what the user typed.</summary>
public static class SqliteFts
{
    /// <summary>
    /// Splits the text where the FTS5 unicode61 tokenizer would (every character that is not a
    /// letter or digit), quotes each word and adds a prefix star, joined by spaces (AND). For
    /// example "O'Brien lab" becomes <c>"O"* "Brien"* "lab"*</c>. Text with no letters or digits
    /// gives an empty string, which callers treat as "no match" rather than sending it to SQLite.
    /// </summary>
    public static string BuildPrefixQuery(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        var query = new StringBuilder();
        var word = new StringBuilder();
        foreach (var ch in text)
        {
            if (char.IsLetterOrDigit(ch))
            {
                word.Append(ch);
                continue;
            }
            AppendTerm(query, word);
        }
        AppendTerm(query, word);
        return query.ToString();
    }

    private static void AppendTerm(StringBuilder query, StringBuilder word)
    {
        if (word.Length == 0)
            return;
        if (query.Length > 0)
            query.Append(' ');
        // Only letters and digits reach here, so the quotes never need escaping.
        query.Append('"').Append(word).Append("\"*");
        word.Clear();
    }
}
