/*
 * A node in an observable folder tree. Identity and display data are init-only, Children is a live
 * collection, and three notifying flags track whether the node is expanded, selected, or on the
 * path to the selection.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Data.Entities;
using Wpf.Ui.Controls;

namespace ZaltaNix.ViewModels;

public sealed partial class ContentFolderTreeNode : ObservableObject
{
	public int Id { get; init; }

	public bool IsSpecial { get; init; }

	public string Name { get; init; } = "";

	public int Depth { get; init; }

	public string AutomationId { get; init; } = "";

	public SymbolRegular Icon { get; init; } = SymbolRegular.FolderOpen24;

	public FolderEntity? Folder { get; init; }

	/// <summary>Physical playlist folder that owns tree children.</summary>
	public int? PlaylistLocalId { get; init; }

	public ObservableCollection<ContentFolderTreeNode> Children { get; } = [];

	/// <summary>
	/// Computed on each read; it raises no notification when Children changes.
	/// </summary>
	public bool HasChildren => Children.Count > 0;

	[ObservableProperty]
	private bool _isExpanded;

	[ObservableProperty]
	private bool _isSelected;

	[ObservableProperty]
	private bool _isOnSelectedPath;
}
