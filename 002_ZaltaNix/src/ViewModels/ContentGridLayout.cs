using System.Windows;

namespace ZaltaNix.ViewModels;

public static class ContentGridLayout
{
	// Title band height (40) is normative for wrap + adjacent lock. 16px content inset
	// keeps title/chip/dates/actions aligned.
	public const double CardWidth = 320; // 288 content + 16px insets each side
	public const double CardHeight = 348; // matches light-ui-design.pen presentationCard (full layout)
	public const double MetaToDatesMinGap = 12;
	/// <summary>
	/// Uniform inset on all sides, so content width is 320 - 2 × 16 = 288.
	/// </summary>
	public static Thickness CardContentMargin { get; } = new(CardContentInset);
	public const double CardContentInset = 16;
	public static Thickness TitleToChipMargin { get; } = new(0, TitleToChipGap, 0, 0);
	public static Thickness DatesToActionsMargin { get; } = new(0, 16, 0, 0);
	public const double TitleToChipGap = 8;
	public const double TitleLineHeight = 20;
	public const int TitleLineLimit = 2;
	/// <summary>
	/// Two 20px lines give the 40px title band.
	/// </summary>
	public const double TitleBandHeight = TitleLineHeight * TitleLineLimit;
	public const double CardGap = 16;
	public const double MaxCellWidth = 520;
	/// <summary>
	/// Card size plus one CardGap per axis: 320 + 16 = 336 and 348 + 16 = 364.
	/// </summary>
	public static Size GridCellSize { get; } = new(336, 364);
	public const double ThumbnailHeight = 160;
	public static GridLength ThumbnailRowHeight { get; } = new(ThumbnailHeight);
	public const double FolderTileWidth = 180;
	public const double FolderTileHeight = 88;
	public const double DownloadAllFabSize = 56;
	public const double DownloadAllFabMargin = 16;
	/// <summary>Reserved below the grid so the last card row clears the download FAB.</summary>
	public const double ScrollerFabClearance = 96;
}
