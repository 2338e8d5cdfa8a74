/*
 * Turns stored form responses into one summary per answerable question. Build parses each row's
 * JSON once and skips display-only question types. For each remaining question it collects every
 * row's non-null answer, matching the question name exactly first and then ignoring case. It then
 * picks a choice, numeric or text summariser by question type. Percentages in choice and numeric
 * bars use the number of rows that answered that question as the denominator.
 */
using System.Text.Json.Nodes;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models;

namespace ZaltaNix.Helpers;

/// <summary>
///     Builds per-question summaries from stored <see cref="FormResponseEntity" /> rows (pure logic, testable).
/// </summary>
public static class FormResponseSummaryBuilder
{
    public static IReadOnlyList<FormQuestionSummary> Build(FormData form, IReadOnlyList<FormResponseEntity> responses)
    {
        // Each row is parsed once here rather than once per question. A row that is blank, exactly
        // "{}", not a JSON object or not parseable keeps Ans as null and is skipped for every
        // question.
        var parsed = new List<(FormResponseEntity Row, JsonObject? Ans)>(responses.Count);
        foreach (var r in responses)
        {
            parsed.Add((Row: r, Ans: TryParseObject(r.Responses)));
        }

        var list = new List<FormQuestionSummary>();
        foreach (var q in form.AllQuestions)
        {
            if (IsDisplayOnly(q.Type))
            {
                continue;
            }

            var answered = new List<(string AttendeeId, JsonNode Node)>();
            foreach (var (row, ans) in parsed)
            {
                // Rows with no property for the question, or whose value is JSON null, are left
                // out, so totals count only rows that actually answered.
                if (ans is null || !TryGetAnswer(ans, q.Name, out var node) || node is null)
                {
                    continue;
                }

                // A null attendee id becomes empty. Such rows still count toward totals, but the
                // choice and numeric builders leave empty ids out of their id lists.
                answered.Add((AttendeeId: row.AttendeeId ?? string.Empty, Node: node));
            }

            var title = string.IsNullOrWhiteSpace(q.Title) ? q.Name : q.Title;
            // Any type not listed here, including ones added later, falls through to the free-text
            // summary.
            list.Add(q.Type switch
            {
                FormQuestionType.Radiogroup
                    or FormQuestionType.Boolean
                    or FormQuestionType.Dropdown
                    => BuildChoiceSummary(q, title, answered, false),
                FormQuestionType.Checkbox
                    or FormQuestionType.Ranking
                    or FormQuestionType.Tagbox
                    => BuildChoiceSummary(q, title, answered, true),
                FormQuestionType.Rating
                    or FormQuestionType.Slider
                    => BuildNumericSummary(q, title, answered),
                _ => BuildTextSummary(q, title, answered)
            });
        }

        return list;
    }

    private static FormQuestionSummary BuildChoiceSummary(
        FormQuestionData q,
        string title,
        List<(string AttendeeId, JsonNode Node)> answered,
        bool multi)
    {
        var choices = GetChoices(q);
        // Keys ignore case, so an answer "red" lands on a declared choice "Red". Seeding every
        // declared choice means choices nobody picked still get a zero-count bar.
        var byValue =
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        foreach (var c in choices)
        {
            byValue[c.Value] = new List<string>();
        }

        foreach (var (attendeeId, node) in answered)
        {
            // Only multi-select answers that are arrays count each element separately. Any other
            // answer, including a lone value on a multi-select question, counts as one scalar.
            if (multi && node is JsonArray ja)
            {
                foreach (var item in ja)
                {
                    AddAttendee(byValue, NodeToScalar(item), attendeeId);
                }
            }
            else
            {
                AddAttendee(byValue, NodeToScalar(node), attendeeId);
            }
        }

        // The denominator is respondents, not selections, so multi-select percentages can exceed
        // 100 in total. For example, with 4 respondents where 3 pick A and 2 pick B, the bars show
        // 75% and 50%.
        var totalAnswered = answered.Count;
        var bars = choices.Select(c => ToBar(c.Text, c.Value, byValue, totalAnswered)).ToList();
        // For single-choice questions, values that match no declared choice get extra bars after
        // the declared ones, labelled with the raw value. For multi-select questions such values
        // are counted in byValue but produce no bar.
        if (!multi)
        {
            foreach (var kv in byValue)
            {
                if (choices.Any(c => string.Equals(c.Value, kv.Key, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                var n = kv.Value.Count;
                bars.Add(new FormChoiceBar(kv.Key, n, Pct(n, totalAnswered), kv.Value));
            }
        }

        return new FormQuestionSummary(
            q.Name,
            title,
            totalAnswered,
            bars,
            FormQuestionSummaryKind.Choices,
            Array.Empty<FormTextResponse>(),
            q.Type);
    }

    private static FormQuestionSummary BuildNumericSummary(
        FormQuestionData q,
        string title,
        List<(string AttendeeId, JsonNode Node)> answered)
    {
        // The sorted keys make the bars come out in ascending numeric order. Only values that
        // actually occur get a bar.
        var nums = new SortedDictionary<int, List<string>>();
        foreach (var (attendeeId, node) in answered)
        {
            // Non-numeric answers are skipped here but still counted in totalAnswered, so the bar
            // percentages can add up to less than 100.
            if (!TryParseInt(node, out var n))
            {
                continue;
            }

            if (!nums.TryGetValue(n, out var a))
            {
                a = [];
                nums[n] = a;
            }

            if (!string.IsNullOrEmpty(attendeeId))
            {
                a.Add(attendeeId);
            }
        }

        var totalAnswered = answered.Count;
        var bars = nums
            .Select(kv => new FormChoiceBar(
                kv.Key.ToString(),
                kv.Value.Count,
                Pct(kv.Value.Count, totalAnswered),
                kv.Value))
            .ToList();

        return new FormQuestionSummary(
            q.Name,
            title,
            totalAnswered,
            bars,
            FormQuestionSummaryKind.Numeric,
            Array.Empty<FormTextResponse>(),
            q.Type);
    }

    private static FormQuestionSummary BuildTextSummary(
        FormQuestionData q,
        string title,
        List<(string AttendeeId, JsonNode Node)> answered)
    {
        // Arrays and objects reach the text list as their JSON text, via NodeToScalar. Blank
        // answers are dropped, but answered.Count still includes them.
        var texts = answered
            .Select(a => new FormTextResponse(a.AttendeeId, NodeToScalar(a.Node)))
            .Where(t => !string.IsNullOrWhiteSpace(t.Text))
            .ToList();

        return new FormQuestionSummary(
            q.Name,
            title,
            answered.Count,
            Array.Empty<FormChoiceBar>(),
            FormQuestionSummaryKind.Text,
            texts,
            q.Type);
    }

    private static FormChoiceBar ToBar(
        string text,
        string value,
        Dictionary<string, List<string>> byValue,
        int totalAnswered)
    {
        // Declared choices are always seeded before this call, so the empty fallback only covers a
        // missing key.
        List<string> ids = byValue.GetValueOrDefault(value) ?? [];

        var n = ids.Count;
        return new FormChoiceBar(
            string.IsNullOrWhiteSpace(text) ? value : text,
            n,
            Pct(n, totalAnswered),
            ids);
    }

    private static void AddAttendee(
        Dictionary<string, List<string>> byValue,
        string v,
        string attendeeId)
    {
        // Empty values, such as an empty string answer, are counted in no bar.
        if (string.IsNullOrEmpty(v))
        {
            return;
        }

        if (!byValue.TryGetValue(v, out var list))
        {
            list = [];
            byValue[v] = list;
        }

        if (!string.IsNullOrEmpty(attendeeId))
        {
            list.Add(attendeeId);
        }
    }

    /// <summary>
    /// A zero total yields 0 instead of dividing by zero. For example, 3 of 8 gives 37.5.
    /// </summary>
    private static double Pct(int n, int total) => total <= 0 ? 0 : 100.0 * n / total;

    /// <summary>
    /// A Boolean question without a choice configuration gets "true" and "false" choices. These
    /// match the strings NodeToScalar produces for JSON booleans.
    /// </summary>
    private static List<FormChoiceData> GetChoices(FormQuestionData q) =>
        q.Configuration switch
        {
            FormQuestionConfiguration.Choices c => c.Items,
            _ when q.Type == FormQuestionType.Boolean =>
            [
                new FormChoiceData("true", "Yes"),
                new FormChoiceData("false", "No")
            ],
            _ => []
        };

    private static bool IsDisplayOnly(FormQuestionType t) =>
        t
            is FormQuestionType.Html
            or FormQuestionType.Image
            or FormQuestionType.File
            or FormQuestionType.Signaturepad;

    /// <summary>
    /// Values are tried as string, then bool, then int, then double (written in invariant culture).
    /// Anything else, including arrays and objects, is serialised to JSON with the surrounding
    /// quotes trimmed.
    /// </summary>
    private static string NodeToScalar(JsonNode? node)
    {
        if (node is null)
        {
            return "";
        }

        if (node is JsonValue v)
        {
            if (v.TryGetValue<string>(out var s))
            {
                return s ?? "";
            }

            if (v.TryGetValue<bool>(out var b))
            {
                return b ? "true" : "false";
            }

            if (v.TryGetValue<int>(out var i))
            {
                return i.ToString();
            }

            if (v.TryGetValue<double>(out var d))
            {
                return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        return node.ToJsonString().Trim('"');
    }

    private static bool TryParseInt(JsonNode? el, out int n)
    {
        n = 0;
        if (el is not JsonValue v)
        {
            return false;
        }

        if (v.TryGetValue(out n))
        {
            return true;
        }

        if (v.TryGetValue(out double d))
        {
            // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
            n = (int)Math.Round(d);
            return true;
        }

        // Numeric strings such as "4" are also accepted.
        return v.TryGetValue(out string? s) && int.TryParse(s, out n);
    }

    private static JsonObject? TryParseObject(string? json)
    {
        // Only the exact text "{}" is treated as empty here. A spaced variant is parsed and simply
        // yields an object with no answers.
        if (string.IsNullOrWhiteSpace(json) || json == "{}")
        {
            return null;
        }

        try
        {
            // Valid JSON that is not an object, such as an array, yields null. Parse errors are
            // caught and also yield null.
            return JsonNode.Parse(json) as JsonObject;
        }
        catch
        {
            return null;
        }
    }

    private static bool TryGetAnswer(JsonObject root, string questionName, out JsonNode? node)
    {
        // An exact key match wins. Otherwise the first key, in object order, that matches ignoring
        // case is used.
        if (root.TryGetPropertyValue(questionName, out var n1) && n1 is not null)
        {
            node = n1;
            return true;
        }

        foreach (var (key, value) in root)
        {
            if (string.Equals(key, questionName, StringComparison.OrdinalIgnoreCase) && value is not null)
            {
                node = value;
                return true;
            }
        }

        node = null;
        return false;
    }
}
