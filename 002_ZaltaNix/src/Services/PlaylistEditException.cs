using System;

namespace ZaltaNix.Services;

/// <summary>Thrown when a playlist edit fails.</summary>
public sealed class PlaylistEditException : Exception
{
    public PlaylistEditException(PlaylistEditCode code, string message) : base(message)
    {
        Code = code;
    }

    public PlaylistEditCode Code { get; }
}
