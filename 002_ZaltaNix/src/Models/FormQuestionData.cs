/*
 * Converts one question element of a form's JSON into a typed question. FromJson reads the common
 * fields, and ParseType maps the "type" string to an enum case. BuildConfiguration then picks a
 * type-specific configuration record, using ParseChoices for choice and row lists. Absent keys
 * take defaults instead of failing, but a key holding the wrong JSON kind throws to the caller.
 */
using System.Text.Json.Nodes;

namespace ZaltaNix.Models;

public class FormQuestionData
{
    public string Name { get; init; } = string.Empty;
    public FormQuestionType Type { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Placeholder { get; init; } = string.Empty;
    public bool IsRequired { get; init; }
    public int PageNumber { get; init; }
    public string VisibleIf { get; init; } = string.Empty;
    public FormQuestionConfiguration Configuration { get; init; } = new FormQuestionConfiguration.None();

    /// <summary>
    /// Every question gets the page number passed in by its caller; the JSON itself is never read
    /// for a page number.
    /// </summary>
    public static FormQuestionData FromJson(JsonNode json, int pageNumber)
    {
        var name = json["name"]?.GetValue<string>() ?? string.Empty;
        // A missing type becomes "unknown", which ParseType maps to Unknown, and that in turn
        // yields a None configuration.
        var type = ParseType(json["type"]?.GetValue<string>() ?? "unknown");
        // Title falls back to the name, so a question without a title still has a label.
        var title = json["title"]?.GetValue<string>() ?? name;
        // The key is read as "placeHolder" with a capital H, and the lookup is case-sensitive.
        var placeholder = json["placeHolder"]?.GetValue<string>() ?? string.Empty;
        var isRequired = json["isRequired"]?.GetValue<bool>() ?? false;
        var visibleIf = json["visibleIf"]?.GetValue<string>() ?? string.Empty;
        var config = BuildConfiguration(type, json);

        return new FormQuestionData
        {
            Name = name,
            Type = type,
            Title = title,
            Placeholder = placeholder,
            IsRequired = isRequired,
            PageNumber = pageNumber,
            VisibleIf = visibleIf,
            Configuration = config
        };
    }

    /// <summary>
    /// Matching ignores case, so "RadioGroup" and "radiogroup" both give Radiogroup; any unlisted
    /// string gives Unknown.
    /// </summary>
    private static FormQuestionType ParseType(string raw) => raw.ToLowerInvariant() switch
    {
        "text" => FormQuestionType.Text,
        "comment" => FormQuestionType.Comment,
        "radiogroup" => FormQuestionType.Radiogroup,
        "checkbox" => FormQuestionType.Checkbox,
        "boolean" => FormQuestionType.Boolean,
        "rating" => FormQuestionType.Rating,
        "dropdown" => FormQuestionType.Dropdown,
        "multipletext" => FormQuestionType.Multipletext,
        "matrix" => FormQuestionType.Matrix,
        "matrixdropdown" => FormQuestionType.Matrixdropdown,
        "matrixdynamic" => FormQuestionType.Matrixdynamic,
        "ranking" => FormQuestionType.Ranking,
        "tagbox" => FormQuestionType.Tagbox,
        "slider" => FormQuestionType.Slider,
        "signaturepad" => FormQuestionType.Signaturepad,
        "file" => FormQuestionType.File,
        "html" => FormQuestionType.Html,
        "image" => FormQuestionType.Image,
        _ => FormQuestionType.Unknown
    };

    /// <summary>
    /// Choice-style types (radiogroup, checkbox, dropdown, ranking, tagbox) share one Choices
    /// record. Comment, Boolean, Signaturepad, File and Unknown fall through to None.
    /// </summary>
    private static FormQuestionConfiguration BuildConfiguration(FormQuestionType type, JsonNode json)
    {
        // Defaults when keys are absent: rating runs from 1 to 5, text input type is "text",
        // matrixdynamic has two rows, and slider runs from 0 to 100 with step 1. rateMin and
        // rateMax are read as doubles and truncated, so 4.7 gives 4. Column entries may be plain
        // strings or objects with "value". A multiple-text item's title falls back to its name,
        // and an image uses "imageLink" before "imageUrl".
        return type switch
        {
            FormQuestionType.Radiogroup or FormQuestionType.Checkbox or FormQuestionType.Dropdown
                or FormQuestionType.Ranking or FormQuestionType.Tagbox
                => new FormQuestionConfiguration.Choices(ParseChoices(json["choices"])),

            FormQuestionType.Rating
                => new FormQuestionConfiguration.Rating(
                    (int)(json["rateMin"]?.GetValue<double>() ?? 1),
                    (int)(json["rateMax"]?.GetValue<double>() ?? 5),
                    json["minRateDescription"]?.GetValue<string>() ?? string.Empty,
                    json["maxRateDescription"]?.GetValue<string>() ?? string.Empty),

            FormQuestionType.Text
                => new FormQuestionConfiguration.Text(
                    json["inputType"]?.GetValue<string>() ?? "text"),

            FormQuestionType.Multipletext
                => new FormQuestionConfiguration.Multipletext(
                    json["items"]?.AsArray().Select(item => new FormMultipleTextItem(
                        item?["name"]?.GetValue<string>() ?? string.Empty,
                        item?["title"]?.GetValue<string>() ?? item?["name"]?.GetValue<string>() ?? string.Empty,
                        item?["placeHolder"]?.GetValue<string>() ?? string.Empty,
                        item?["isRequired"]?.GetValue<bool>() ?? false)).ToList()
                    ?? []),

            FormQuestionType.Matrix or FormQuestionType.Matrixdropdown
                => new FormQuestionConfiguration.Matrix(
                    Columns: json["columns"]?.AsArray().Select(c => (c as JsonObject)?["value"]?.GetValue<string>() ?? c?.GetValue<string>() ?? string.Empty).ToList() ?? [],
                    Rows: ParseChoices(json["rows"]),
                    ChoiceItems: ParseChoices(json["choices"])),

            FormQuestionType.Matrixdynamic
                => new FormQuestionConfiguration.Matrixdynamic(
                    Columns: json["columns"]?.AsArray().Select(c => (c as JsonObject)?["value"]?.GetValue<string>() ?? c?.GetValue<string>() ?? string.Empty).ToList() ?? [],
                    RowCount: json["rowCount"]?.GetValue<int>() ?? 2),

            FormQuestionType.Slider
                => new FormQuestionConfiguration.Slider(
                    Min: json["rangeMin"]?.GetValue<double>() ?? 0,
                    Max: json["rangeMax"]?.GetValue<double>() ?? 100,
                    Step: json["step"]?.GetValue<double>() ?? 1),

            FormQuestionType.Html
                => new FormQuestionConfiguration.Html(json["html"]?.GetValue<string>() ?? string.Empty),

            FormQuestionType.Image
                => new FormQuestionConfiguration.Image(
                    json["imageLink"]?.GetValue<string>() ?? json["imageUrl"]?.GetValue<string>() ?? string.Empty),

            _ => new FormQuestionConfiguration.None()
        };
    }

    /// <summary>
    /// A null node gives an empty list. Each entry may be a bare string, used as both value and
    /// text, or an object whose "text" falls back to its "value". For example, "red" gives ("red",
    /// "red"), and {"value":"r","text":"Red"} gives ("r", "Red").
    /// </summary>
    private static List<FormChoiceData> ParseChoices(JsonNode? node)
    {
        if (node is null)
            return [];

        return node.AsArray().Select(c =>
        {
            var value = (c as JsonObject)?["value"]?.GetValue<string>() ?? c?.GetValue<string>() ?? string.Empty;
            var text = (c as JsonObject)?["text"]?.GetValue<string>() ?? value;
            return new FormChoiceData(value, text);
        }).ToList();
    }
}
