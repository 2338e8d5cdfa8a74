namespace ZaltaNix.Helpers;

/// <summary>
/// Enterprise teams that allow contact CRUD from tablet/desktop (macOS parity).
/// </summary>
public static class UserContactMimeniaTeam
{
	public static readonly IReadOnlySet<int> Ids = new HashSet<int>
	{
		310,
		298,
		297,
		299,
		285,
	};

	/// <summary>
	/// A null team ID always returns false.
	/// </summary>
	public static bool Contains(int? teamId) =>
		teamId is { } id && Ids.Contains(id);
}
