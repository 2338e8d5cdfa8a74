namespace ZaltaNix.Helpers;

/// <summary>
/// Pure helper: given a visible_if expression, push every <c>{questionName}</c>
/// driver into a HashSet. Uses span-based scanning - no regex.
/// </summary>
public static class VisibleIfDrivers
{
    /// <summary>
    /// Walk <paramref name="expression"/> and collect every <c>{name}</c> token.
    /// Names are trimmed; tokens with empty content are dropped.
    /// </summary>
    public static void Collect(string? expression, HashSet<string> into)
    {
        // An unclosed '{' ends the scan, so a trailing "{name" is ignored. Braces are not nested:
        // "{a{b}" yields "a{b".
        if (string.IsNullOrEmpty(expression)) return;

        var span = expression.AsSpan();
        while (true)
        {
            var open = span.IndexOf('{');
            if (open < 0) return;
            span = span[(open + 1)..];
            var close = span.IndexOf('}');
            if (close < 0) return;

            var name = span[..close].Trim();
            if (name.Length > 0) into.Add(name.ToString());

            span = span[(close + 1)..];
        }
    }
}
