using System.Text.RegularExpressions;

namespace ZaltaNix.Helpers;

/// <summary>
///     Compile-time <see cref="System.Text.RegularExpressions.GeneratedRegexAttribute" /> patterns.
/// </summary>
public static partial class GeneratedTextRegex
{
    /// <summary>Markdown bold <c>**text**</c> (non-greedy).</summary>
    [GeneratedRegex(@"\*\*(.+?)\*\*", RegexOptions.CultureInvariant)]
    public static partial Regex MarkdownBold();

    /// <summary>Single-asterisk emphasis after bold conversion.</summary>
    [GeneratedRegex(@"\*(.+?)\*", RegexOptions.CultureInvariant)]
    public static partial Regex MarkdownItalic();

    /// <summary>Crude removal of HTML tags for plain-text labels.</summary>
    [GeneratedRegex(@"<[^>]+>", RegexOptions.CultureInvariant)]
    public static partial Regex HtmlTags();
}
