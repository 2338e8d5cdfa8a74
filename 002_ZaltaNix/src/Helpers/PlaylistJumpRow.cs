namespace ZaltaNix.Helpers;

/// <summary>
/// A row in the playlist chooser.
/// </summary>
public sealed record PlaylistJumpRow(int Id, string Name, bool IsCurrent, bool IsOnDevice);
