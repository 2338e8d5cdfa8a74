/*
 * Turns a form definition stored as JSON into a read-only tree of pages and questions. Pages are
 * numbered from one by their position in the "pages" array, and that number is passed down to each
 * question parser. Any exception during parsing makes the whole conversion return null rather than
 * a partial form.
 */
using System.Text.Json.Nodes;

namespace ZaltaNix.Models;

public class FormData
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public bool ShowPageTitles { get; init; }
    public List<FormPageData> Pages { get; init; } = [];

    /// <summary>Flat list of all questions across all pages, in order.</summary>
    public IEnumerable<FormQuestionData> AllQuestions => Pages.SelectMany(p => p.Questions);

    /// <summary>
    /// Missing "showPageTitles", "pages" or "elements" keys fall back to false or empty lists. A
    /// key holding the wrong JSON kind, such as "pages" not being an array, throws and is caught
    /// below.
    /// </summary>
    public static FormData? FromJson(int formId, string name, string dataJson)
    {
        try
        {
            var root = JsonNode.Parse(dataJson);
            if (root is null) return null;

            var showPageTitles = root["showPageTitles"]?.GetValue<bool>() ?? false;
            var pages = root["pages"]?.AsArray().Select((pageJson, idx) =>
            {
                var pageNumber = idx + 1;
                var questions = pageJson?["elements"]?.AsArray()
                    .Select(q => FormQuestionData.FromJson(q!, pageNumber))
                    .ToList() ?? [];

                return new FormPageData
                {
                    PageNumber = pageNumber,
                    Name = pageJson?["name"]?.GetValue<string>() ?? string.Empty,
                    Questions = questions
                };
            }).ToList() ?? [];

            return new FormData
            {
                Id = formId,
                Name = name,
                ShowPageTitles = showPageTitles,
                Pages = pages
            };
        }
        catch { return null; }
    }
}
