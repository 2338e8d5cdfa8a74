namespace ZaltaNix.Helpers;

/// <summary>Which control the markdown renderer should build for a single parsed block.</summary>
public enum HaystackMarkdownKind
{
    /// <summary>Heading line.</summary>
    Heading,
    /// <summary>Line that started with a bullet or numbered prefix.</summary>
    ListItem,
    /// <summary>Plain body line.</summary>
    Paragraph,
}
