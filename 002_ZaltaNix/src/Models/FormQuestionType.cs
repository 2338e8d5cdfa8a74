/*
 * Enumerates SurveyJS question types in C# casing, with Unknown as a separate last member beside
 * the named types.
 */
namespace ZaltaNix.Models;

/// <summary>SurveyJS question types we support.</summary>
public enum FormQuestionType
{
    Text,
    Comment,
    Radiogroup,
    Checkbox,
    Boolean,
    Rating,
    Dropdown,
    Multipletext,
    Matrix,
    Matrixdropdown,
    Matrixdynamic,
    Ranking,
    Tagbox,
    Slider,
    Signaturepad,
    File,
    Html,
    Image,
    Unknown,
}
