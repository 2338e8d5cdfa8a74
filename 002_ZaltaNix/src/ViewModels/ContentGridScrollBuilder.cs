/*
 * Flattens folders and presentation cards into one observable list of mixed items. The order is an
 * optional folder band, then an optional section header, then each card in its given order.
 */
using System.Collections.ObjectModel;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.ViewModels;

public static class ContentGridScrollBuilder
{
	public static ObservableCollection<object> Build(
		bool showFolders,
		IReadOnlyList<FolderEntity> folders,
		IReadOnlyList<PresentationCardViewModel> presentations,
		string? sectionTitle = null,
		bool includeSectionHeader = true)
	{
		var items = new List<object>(2 + presentations.Count);
		if (showFolders && folders.Count > 0)
			items.Add(new ContentGridFoldersBand(folders));

		// With no presentations, no header is added. If folders are also hidden or empty, the
		// result is an empty list.
		if (presentations.Count > 0)
		{
			if (includeSectionHeader)
			{
				// A null or blank title falls back to the shared "Content" header's title.
				var title = string.IsNullOrWhiteSpace(sectionTitle)
					? ContentGridSectionHeader.Content.Title
					: sectionTitle;
				items.Add(new ContentGridSectionHeader(title));
			}

			foreach (var presentation in presentations)
				items.Add(presentation);
		}

		return new ObservableCollection<object>(items);
	}
}
