using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZaltaNix.Helpers;

/// <summary>
/// Text holds the content without its marker; DisplayText is what is shown, for example "• item"
/// for bullets or "2. step" for numbered items.
/// </summary>
public sealed class HaystackMarkdownBlock
{
    public HaystackMarkdownKind Kind { get; init; }
    public int Level { get; init; }
    public string Text { get; init; } = string.Empty;
    public string DisplayText { get; init; } = string.Empty;
}

/// <summary>Compact markdown subset for Haystack answers.</summary>
public static class HaystackMarkdown
{
    public static readonly DependencyProperty InlineTextProperty =
        DependencyProperty.RegisterAttached(
            "InlineText",
            typeof(string),
            typeof(HaystackMarkdown),
            new PropertyMetadata(null, OnInlineTextChanged));

    public static void SetInlineText(TextBlock element, string? value)
        => element.SetValue(InlineTextProperty, value);

    public static string? GetInlineText(TextBlock element)
        => (string?)element.GetValue(InlineTextProperty);

    private static void OnInlineTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TextBlock text)
            ApplyInlines(text, e.NewValue as string ?? string.Empty);
    }

    /// <summary>
    /// Line-based parse: blank lines end a paragraph, headings and list items each become one
    /// block, and the remaining lines join with spaces. Null or blank input gives an empty list.
    /// </summary>
    public static IReadOnlyList<HaystackMarkdownBlock> Parse(string? markdown)
    {
        if (string.IsNullOrWhiteSpace(markdown))
            return [];

        var blocks = new List<HaystackMarkdownBlock>();
        // CRLF is normalised first so a stray '\r' is not left at the end of each line; lone '\r'
        // separators are not split.
        var lines = markdown.Replace("\r\n", "\n", StringComparison.Ordinal).Split('\n');
        var paragraph = new List<string>();

        foreach (var raw in lines)
        {
            var trimmed = raw.Trim();
            if (trimmed.Length == 0)
            {
                FlushParagraph(blocks, paragraph);
                continue;
            }

            if (HeadingMatch(trimmed) is { } heading)
            {
                FlushParagraph(blocks, paragraph);
                blocks.Add(heading);
                continue;
            }

            if (trimmed.StartsWith("- ", StringComparison.Ordinal) ||
                trimmed.StartsWith("* ", StringComparison.Ordinal))
            {
                FlushParagraph(blocks, paragraph);
                // Safe slice: the trim and the two-character prefix guarantee at least two
                // characters. "- " alone cannot occur because trimming would drop the space.
                var item = trimmed[2..];
                blocks.Add(new HaystackMarkdownBlock
                {
                    Kind = HaystackMarkdownKind.ListItem,
                    Text = item,
                    DisplayText = $"• {item}"
                });
                continue;
            }

            if (TryOrderedList(trimmed, out var orderedText))
            {
                FlushParagraph(blocks, paragraph);
                blocks.Add(new HaystackMarkdownBlock
                {
                    Kind = HaystackMarkdownKind.ListItem,
                    Text = orderedText,
                    DisplayText = trimmed
                });
                continue;
            }

            paragraph.Add(trimmed);
        }

        FlushParagraph(blocks, paragraph);
        return blocks;
    }

    public static void ApplyInlines(TextBlock target, string text)
    {
        target.Inlines.Clear();
        AppendInlines(target.Inlines, text);
    }

    /// <summary>
    /// Bold is tried before italic so "**x**" is not read as an italic around "*x*". An unmatched
    /// marker is emitted as plain text.
    /// </summary>
    public static void AppendInlines(InlineCollection inlines, string text)
    {
        var index = 0;
        while (index < text.Length)
        {
            if (TrySpan(text, index, "**", out var next, out var inner))
            {
                inlines.Add(new Run(inner) { FontWeight = FontWeights.SemiBold });
                index = next;
                continue;
            }

            if (TrySpan(text, index, "*", out next, out inner))
            {
                inlines.Add(new Run(inner) { FontStyle = FontStyles.Italic });
                index = next;
                continue;
            }

            // NextMarkup searches from index+1, so a lone '*' at index still advances and the loop
            // cannot spin.
            var nextMarkup = NextMarkup(text, index);
            inlines.Add(new Run(text[index..nextMarkup]));
            index = nextMarkup;
        }
    }

    private static bool TryOrderedList(string trimmed, out string text)
    {
        text = string.Empty;
        var digits = 0;
        while (digits < trimmed.Length && char.IsAsciiDigit(trimmed[digits]))
            digits++;

        // Needs digits, then ".", then a space; "12.x" and "3." are rejected.
        if (digits == 0 || digits + 1 >= trimmed.Length || trimmed[digits] != '.' || trimmed[digits + 1] != ' ')
            return false;

        text = trimmed[(digits + 2)..];
        return text.Length > 0;
    }

    private static HaystackMarkdownBlock? HeadingMatch(string trimmed)
    {
        var level = 0;
        // At most six '#' are counted, so "####### x" fails because its seventh character is not a
        // space.
        while (level < trimmed.Length && trimmed[level] == '#' && level < 6)
            level++;

        // A heading needs a space after its hashes; "#tag" stays paragraph text.
        if (level == 0 || level >= trimmed.Length || trimmed[level] != ' ')
            return null;

        var headingText = trimmed[(level + 1)..];
        return new HaystackMarkdownBlock
        {
            Kind = HaystackMarkdownKind.Heading,
            Level = level,
            Text = headingText,
            DisplayText = headingText
        };
    }

    private static void FlushParagraph(
        List<HaystackMarkdownBlock> blocks,
        List<string> paragraph)
    {
        if (paragraph.Count == 0)
            return;

        var text = string.Join(' ', paragraph);
        blocks.Add(new HaystackMarkdownBlock
        {
            Kind = HaystackMarkdownKind.Paragraph,
            Text = text,
            DisplayText = text
        });
        paragraph.Clear();
    }

    private static bool TrySpan(
        string text,
        int start,
        string marker,
        out int end,
        out string inner)
    {
        end = start;
        inner = string.Empty;
        // Needs room for both markers plus at least one character between them, for example
        // "**a**" needs 5.
        if (start + marker.Length * 2 > text.Length)
            return false;

        if (!text.AsSpan(start).StartsWith(marker, StringComparison.Ordinal))
            return false;

        // The first closing marker ends the span, so nested or overlapping markers are not
        // supported.
        var close = text.IndexOf(marker, start + marker.Length, StringComparison.Ordinal);
        if (close < 0)
            return false;

        inner = text[(start + marker.Length)..close];
        if (inner.Length == 0)
            return false;

        end = close + marker.Length;
        return true;
    }

    private static int NextMarkup(string text, int start)
    {
        var bold = text.IndexOf("**", start + 1, StringComparison.Ordinal);
        var italic = text.IndexOf('*', start + 1);
        var next = text.Length;
        if (bold >= 0)
            next = Math.Min(next, bold);
        if (italic >= 0)
            next = Math.Min(next, italic);

        return next;
    }
}
