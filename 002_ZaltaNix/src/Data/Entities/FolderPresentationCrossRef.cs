/*
 * Join row linking a folder to a presentation by their ids.
 */
namespace ZaltaNix.Data.Entities;

public class FolderPresentationCrossRef
{
    public int FolderId { get; set; }
    public int PresentationId { get; set; }
}
