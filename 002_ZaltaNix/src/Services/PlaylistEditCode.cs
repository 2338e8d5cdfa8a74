namespace ZaltaNix.Services;

/// <summary>Why a playlist membership edit failed without throwing.</summary>
public enum PlaylistEditCode
{
    /// <summary>
    /// Codes for a membership edit that failed without throwing an exception.
    /// </summary>
    TeamNotEditable,
    AlreadyInPlaylist,
    NotInPlaylist,
    PlaylistGone,
    EmptyName,
}
