namespace ZaltaNix.Services;

/// <summary>
/// Event fired when the current team changes.
/// </summary>
public sealed class TeamChangedEventArgs : EventArgs
{
    /// <summary>
    /// Both ids are required, so every notice names the team left and the team entered.
    /// </summary>
    public required int PreviousTeamId { get; init; }
    public required int NewTeamId { get; init; }
    /// <summary>
    /// Empty rather than null when no name is supplied.
    /// </summary>
    public string NewTeamName { get; init; } = string.Empty;
}
