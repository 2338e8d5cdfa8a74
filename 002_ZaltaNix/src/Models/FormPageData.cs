/*
 * One page of a parsed form: its name, one-based number and questions.
 */
namespace ZaltaNix.Models;

public class FormPageData
{
    public string Name { get; init; } = string.Empty;
    public int PageNumber { get; init; }
    public List<FormQuestionData> Questions { get; init; } = [];
}
