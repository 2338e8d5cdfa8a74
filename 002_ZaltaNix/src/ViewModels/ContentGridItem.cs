/*
 * Two item types for a mixed grid list: a band wrapping a folder list, and a titled section
 * header.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.ViewModels;

public sealed class ContentGridFoldersBand(IReadOnlyList<FolderEntity> folders)
{
	public IReadOnlyList<FolderEntity> Folders { get; } = folders;
}

public sealed class ContentGridSectionHeader(string title)
{
	public string Title { get; } = title;

	public static ContentGridSectionHeader Content { get; } = new("Content");
}
