/*
 * Decides whether a form question is visible by evaluating its visible_if expression against
 * FormAnswers. EvalExpr splits at the first top-level " or ", then at the first top-level " and ",
 * recursing on both halves. It then unwraps outer parentheses, and finally EvalSimple handles a
 * single {name} with an optional operator. An empty expression and any form EvalSimple does not
 * recognize evaluate to true, so such a question stays visible.
 */
using ZaltaNix.Models;

namespace ZaltaNix.Helpers;

/// <summary>
/// Pure visible_if expression evaluator. Expressions are small Liquid-style
/// predicates over named answers, e.g. <c>{q_has_pets} == true</c> or
/// <c>{q_state} == 'CA' and {q_zip}</c>.
/// </summary>
public static class VisibleIfEvaluator
{
    public static bool Evaluate(string expression, FormAnswers answers)
    {
        var expr = expression.Trim();
        if (expr.Length == 0) return true;
        return EvalExpr(expr, answers);
    }

    private static bool EvalExpr(string expr, FormAnswers answers)
    {
        // Splitting at " or " before " and " makes "and" bind tighter. For example, "{a} and {b}
        // or {c}" splits into "{a} and {b}" and "{c}". The operators only match with a space on
        // each side.
        var orIdx = FindTopLevelOp(" or ", expr);
        if (orIdx >= 0)
        {
            var left  = expr[..orIdx];
            var right = expr[(orIdx + " or ".Length)..];
            return EvalExpr(left, answers) || EvalExpr(right, answers);
        }

        var andIdx = FindTopLevelOp(" and ", expr);
        if (andIdx >= 0)
        {
            var left  = expr[..andIdx];
            var right = expr[(andIdx + " and ".Length)..];
            return EvalExpr(left, answers) && EvalExpr(right, answers);
        }

        // An expression wrapped in parentheses is unwrapped and evaluated again.
        if (expr.Length > 1 && expr[0] == '(' && expr[^1] == ')')
            return EvalExpr(expr[1..^1], answers);

        return EvalSimple(expr, answers);
    }

    private static bool EvalSimple(string expr, FormAnswers answers)
    {
        var open = expr.IndexOf('{');
        var close = expr.IndexOf('}');
        // Without a brace pair in order, the expression is treated as true.
        if (open < 0 || close <= open) return true;

        var name = expr[(open + 1)..close];
        var rest = expr[(close + 1)..].Trim();
        // A bare {name} and "notempty" both test that the question is answered; the keywords are
        // matched ignoring case.
        if (rest.Length == 0) return answers.HasAnswer(name);

        var lower = rest.ToLowerInvariant();
        if (lower == "notempty") return answers.HasAnswer(name);
        if (lower == "empty") return !answers.HasAnswer(name);
        // For example, "{q_pets} contains 'dog'" checks whether GetArray("q_pets") holds "dog"
        // once the quotes are stripped.
        if (lower.StartsWith("contains ", StringComparison.Ordinal))
        {
            var value = rest["contains ".Length..].Trim();
            return answers.GetArray(name).Contains(StripQuotes(value));
        }

        if (rest.StartsWith("!=", StringComparison.Ordinal) || rest.StartsWith("<>", StringComparison.Ordinal))
            return !MatchesScalar(name, rest[2..].Trim(), answers);

        // "==" must be tested before the single "=" branch; otherwise "== 'CA'" would leave "=
        // 'CA'" as the value.
        if (rest.StartsWith("==", StringComparison.Ordinal))
            return MatchesScalar(name, rest[2..].Trim(), answers);

        if (rest.StartsWith('='))
            return MatchesScalar(name, rest[1..].Trim(), answers);

        return true;
    }

    private static bool MatchesScalar(string name, string rawValue, FormAnswers answers)
    {
        var lower = rawValue.ToLowerInvariant();
        // true and false are recognized ignoring case, before quotes are stripped. A quoted 'true'
        // therefore falls through to a string comparison with "true".
        if (lower == "true") return answers.GetBoolean(name);
        if (lower == "false") return !answers.GetBoolean(name);

        var stripped = StripQuotes(rawValue);
        // Quoted or bare integers compare as numbers: both "{q_age} == 18" and "== '18'" compare
        // GetInt with 18.
        if (int.TryParse(stripped, out var intValue))
            return answers.GetInt(name) == intValue;

        // Any other value is compared as an ordinal, case-sensitive string.
        return answers.GetString(name) == stripped;
    }

    /// <summary>
    /// Scan <paramref name="expr"/> for the first <paramref name="op"/> at
    /// brace/paren depth 0. Brace-aware so "or"/"and" tokens inside a
    /// question name don't split before we get to the real operator.
    /// </summary>
    private static int FindTopLevelOp(string op, string expr)
    {
        // depth counts parentheses, inBrace marks text inside {name}, and quote holds the open
        // quote character. A quote opens only at the start or after whitespace, '=' or '>', so an
        // apostrophe inside a word does not start one. For example, in "{a} == 'x or y'" the " or
        // " inside the quotes is skipped.
        var depth = 0;
        var inBrace = false;
        var quote = '\0';
        // The bound keeps the slice i..i+op.Length inside the string.
        for (var i = 0; i <= expr.Length - op.Length; i++)
        {
            var c = expr[i];
            if (quote != '\0')
            {
                if (c == quote) quote = '\0';
                continue;
            }
            if (!inBrace && (c == '\'' || c == '"') &&
                (i == 0 || char.IsWhiteSpace(expr[i - 1]) || expr[i - 1] == '=' || expr[i - 1] == '>'))
            {
                quote = c;
                continue;
            }
            if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (c == '{') inBrace = true;
            else if (c == '}') inBrace = false;
            if (inBrace || depth != 0) continue;
            // Matched ignoring case, so " OR " and " And " also split.
            if (expr[i..(i + op.Length)].Equals(op, StringComparison.OrdinalIgnoreCase)) return i;
        }
        return -1;
    }

    private static string StripQuotes(string value)
    {
        // Strips only a matching pair of the same quote character; "'CA\"" is returned unchanged.
        if (value.Length >= 2 &&
            ((value[0] == '\'' && value[^1] == '\'') || (value[0] == '"' && value[^1] == '"')))
        {
            return value[1..^1];
        }
        return value;
    }
}
