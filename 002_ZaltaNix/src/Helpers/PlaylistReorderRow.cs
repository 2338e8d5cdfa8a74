namespace ZaltaNix.Helpers;

/// <summary>
/// A row in the playlist reorder window: one presentation of the open playlist.
/// </summary>
public sealed record PlaylistReorderRow(int Id, string Name);
