namespace ZaltaNix.Helpers;

/// <summary>
/// Pairs a code with its display name; nothing here checks either value.
/// </summary>
public readonly record struct GeoCodeOption(string Code, string Name);
