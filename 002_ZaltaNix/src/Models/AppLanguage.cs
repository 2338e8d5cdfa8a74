namespace ZaltaNix.Models;

/// <summary>User-visible UI language. <see cref="System"/> defers to the OS culture.</summary>
public enum AppLanguage
{
    /// <summary>No explicit choice - follow the OS culture.</summary>
    System,
    /// <summary>
    /// System defers to the OS culture; every other member pins one UI language regardless of OS
    /// settings.
    /// </summary>
    English,
    Danish,
    Dutch,
    French,
    FrenchCanadian,
    German,
    Hindi,
    Italian,
    Japanese,
    Korean,
    Polish,
    PortugueseBrazil,
    SimplifiedChinese,
    Spanish,
    SpanishLatinAmerica,
    TraditionalChinese,
}
