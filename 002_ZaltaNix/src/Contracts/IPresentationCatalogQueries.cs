/*
 * Declares asynchronous queries that return lists of presentation, folder and label entities,
 * either whole or filtered by owner, folder, folder tree, label or id.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Contracts;

public interface IPresentationCatalogQueries
{
    Task<List<PresentationEntity>> GetMainListPresentationsAsync();
    Task<List<PresentationEntity>> GetAllPresentationsAsync();
    Task<List<PresentationEntity>> GetEmailShareEligibleAsync(int? selectedTemplateId);
    Task<List<PresentationEntity>> GetBookmarkedPresentationsAsync();
    Task<List<PresentationEntity>> GetNewPresentationsAsync();
    Task<List<PresentationEntity>> GetPresentationsByOwnerAsync(int userId);
    Task<List<PresentationEntity>> GetPresentationsByFolderAsync(int folderId);
    Task<List<PresentationEntity>> GetPresentationsInFolderTreeAsync(int folderId);
    /// <summary>
    /// Returns ids in a HashSet, which gives callers constant-time membership tests and holds no
    /// duplicate ids.
    /// </summary>
    Task<HashSet<int>> GetPresentationIdsInFolderTreeAsync(int folderId);
    Task<List<FolderEntity>> GetRootFoldersAsync();
    Task<List<FolderEntity>> GetSubfoldersAsync(int parentFolderId);
    Task<List<FolderEntity>> GetAllFoldersAsync();
    /// <summary>
    /// The result is nullable, so callers must handle a presentation that is not found.
    /// </summary>
    Task<PresentationEntity?> GetPresentationByIdAsync(int id);
    /// <summary>
    /// One call yields a special folder's presentations, its subfolders and a title, which may be
    /// null; the current user id is passed in alongside.
    /// </summary>
    Task<(List<PresentationEntity> Presentations, List<FolderEntity> SubFolders, string? Title)> LoadSpecialFolderAsync(
        int specialFolderId, int currentUserId);
    Task<List<LabelEntity>> GetAllLabelsAsync();
    Task<HashSet<int>> GetPresentationIdsForLabelAsync(int labelId);
    Task<List<PresentationEntity>> GetPresentationsByLabelAsync(int labelId);
}
