/*
 * Compares old and new id sequences of cards and folders position by position, so callers can tell
 * a pure content refresh from a structural change. StructureChanged combines the two results: a
 * reorder, insertion or removal in either list counts as structural.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.ViewModels;

public static class ContentCatalogProjector
{
	public static bool SameIdOrder(IReadOnlyList<int> previous, IReadOnlyList<int> next)
	{
		// A length mismatch decides at once; two empty lists count as the same order.
		if (previous.Count != next.Count)
			return false;

		for (var i = 0; i < previous.Count; i++)
		{
			if (previous[i] != next[i])
				return false;
		}

		return true;
	}

	public static bool SameIdOrder(
		IReadOnlyList<PresentationCardViewModel> previous,
		IReadOnlyList<PresentationCardViewModel> next)
	{
		if (previous.Count != next.Count)
			return false;

		for (var i = 0; i < previous.Count; i++)
		{
			if (previous[i].Id != next[i].Id)
				return false;
		}

		return true;
	}

	public static bool SameFolderOrder(
		IReadOnlyList<FolderEntity> previous,
		IReadOnlyList<FolderEntity> next)
	{
		if (previous.Count != next.Count)
			return false;

		for (var i = 0; i < previous.Count; i++)
		{
			if (previous[i].Id != next[i].Id)
				return false;
		}

		return true;
	}

	public static bool StructureChanged(bool cardsSameOrder, bool foldersSame)
	{
		return !cardsSameOrder || !foldersSame;
	}
}
