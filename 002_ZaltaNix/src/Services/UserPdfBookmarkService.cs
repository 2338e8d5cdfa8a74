/*
 * Keeps a local table of user PDF bookmarks for each presentation in step with a remote API, so
 * bookmarks work even when the API cannot be reached. Add and delete write the local row first
 * with a pending flag, then call the API and clear the flag only if the call succeeds; failures
 * are logged and left for a later retry. LoadBookmarksAsync first replays pending creates and
 * deletes, then merges the remote list into the local rows by identifier. If any step throws, it
 * falls back to reading local rows only. Each method opens its own short-lived context from the
 * factory, so no tracked state carries between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services
{
    /// <summary>
    /// Local cache + API sync for user-created Nutrient PDF bookmarks.
    /// Page displayed to the user is 1-indexed; API stores 0-indexed page_index.
    /// </summary>
    public sealed class UserPdfBookmarkService
    {
        private readonly IZaltaNixApi _api;
        private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
        private readonly ILogger<UserPdfBookmarkService> _logger;

        public UserPdfBookmarkService(
            IZaltaNixApi api,
            IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
            ILogger<UserPdfBookmarkService> logger)
        {
            _api = api;
            _dbContextFactory = dbContextFactory;
            _logger = logger;
        }

        /// <summary>
        /// Returns non-deleted bookmarks for the presentation, sorted by page. Flushing pending
        /// changes before the fetch means rows added locally are already on the server when the
        /// remote list is merged.
        /// </summary>
        public async Task<List<UserPdfBookmarkEntity>> LoadBookmarksAsync(int presentationId, CancellationToken ct = default)
        {
            try
            {
                await FlushPendingAsync(presentationId, ct);

                // The API call takes no presentation argument, so the list is filtered here.
                // Entries with an empty identifier are dropped because the identifier is the merge
                // key.
                var remote = await _api.GetPdfBookmarksAsync();
                var forPresentation = remote
                    .Where(b => b.PresentationId == presentationId && !string.IsNullOrEmpty(b.Identifier))
                    .ToList();

                await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
                // Remote entries with an empty identifier were filtered out above, so local rows
                // with an empty identifier can never match one; they are deleted in the database
                // before the dictionary is built.
                await db.UserPdfBookmarks
                    .Where(b => b.PresentationId == presentationId && b.NutrientIdentifier == "")
                    .ExecuteDeleteAsync(ct);

                // Rows marked for deletion are left out, so a remote entry whose deletion is still
                // pending is not matched here. A duplicate identifier among the remaining rows
                // makes ToDictionaryAsync throw, which lands in the catch below.
                var local = await db.UserPdfBookmarks
                    .Where(b => b.PresentationId == presentationId && !b.IsPendingDelete)
                    .ToDictionaryAsync(b => b.NutrientIdentifier, ct);

                foreach (var dto in forPresentation)
                {
                    var displayPage = dto.DisplayPage;
                    // A blank remote name falls back to a page label; for example, display page 3
                    // becomes "Page 3".
                    var name = string.IsNullOrWhiteSpace(dto.Name)
                        ? $"Page {displayPage}"
                        : dto.Name;

                    if (local.TryGetValue(dto.Identifier, out var entity))
                    {
                        // A remote id of 0 keeps the id the row already has.
                        entity.Id = dto.Id != 0 ? dto.Id : entity.Id;
                        entity.Name = name;
                        entity.Page = displayPage;
                        entity.IsPendingSync = false;
                        // A default remote timestamp keeps the local one; new rows below use the
                        // current UTC time instead.
                        if (dto.CreatedAt != default)
                            entity.CreatedAt = dto.CreatedAt;
                    }
                    else
                    {
                        db.UserPdfBookmarks.Add(new UserPdfBookmarkEntity
                        {
                            Id = dto.Id,
                            PresentationId = dto.PresentationId,
                            NutrientIdentifier = dto.Identifier,
                            Name = name,
                            Page = displayPage,
                            IsPendingSync = false,
                            CreatedAt = dto.CreatedAt == default ? DateTime.UtcNow : dto.CreatedAt
                        });
                    }
                }

                // A single save commits all updates and inserts together.
                await db.SaveChangesAsync(ct);

                return await db.UserPdfBookmarks
                    .Where(b => b.PresentationId == presentationId && !b.IsPendingDelete)
                    .OrderBy(b => b.Page)
                    .ToListAsync(ct);
            }
            catch (Exception ex)
            {
                // Any failure, whether from the network, the database or a duplicate key, is
                // logged, and the local read below runs instead.
                _logger.LogWarning(ex, "Error loading PDF bookmarks for presentation {Id}", presentationId);
            }

            // The context from the try block has already been disposed at this point, so a new one
            // is opened for the fallback read.
            await using var dbLoad = await _dbContextFactory.CreateDbContextAsync(ct);
            return await dbLoad.UserPdfBookmarks
                .Where(b => b.PresentationId == presentationId && !b.IsPendingDelete)
                .OrderBy(b => b.Page)
                .ToListAsync(ct);
        }

        /// <summary>
        /// The row is saved with IsPendingSync before the upload. If the upload fails,
        /// FlushPendingAsync retries it on the next load. The same context keeps tracking the
        /// entity, so the second save updates that row.
        /// </summary>
        public async Task AddBookmarkAsync(int presentationId, string nutrientIdentifier, string name, int page, CancellationToken ct = default)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
            var entity = new UserPdfBookmarkEntity
            {
                PresentationId = presentationId,
                NutrientIdentifier = nutrientIdentifier,
                Name = name,
                Page = page,
                IsPendingSync = true
            };
            db.UserPdfBookmarks.Add(entity);
            await db.SaveChangesAsync(ct);

            try
            {
                var created = await _api.CreatePdfBookmarkAsync(
                    presentationId,
                    ToCreateRequest(nutrientIdentifier, name, page));
                entity.Id = created.Id;
                entity.IsPendingSync = false;
                await db.SaveChangesAsync(ct);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Bookmark upload deferred for {Identifier}", nutrientIdentifier);
            }
        }

        /// <summary>
        /// If no row matches, the method returns without calling the API. Otherwise the row is
        /// marked pending delete first, so LoadBookmarksAsync hides it at once even if the API call
        /// fails.
        /// </summary>
        public async Task DeleteBookmarkAsync(int presentationId, string nutrientIdentifier, CancellationToken ct = default)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
            var entity = await db.UserPdfBookmarks
                .FirstOrDefaultAsync(b => b.PresentationId == presentationId && b.NutrientIdentifier == nutrientIdentifier, ct);

            if (entity != null)
            {
                entity.IsPendingDelete = true;
                await db.SaveChangesAsync(ct);
            }
            else
            {
                return;
            }

            try
            {
                await _api.DeletePdfBookmarkAsync(presentationId, nutrientIdentifier);
                // The row is removed only after the API confirms the delete.
                db.UserPdfBookmarks.Remove(entity);
                await db.SaveChangesAsync(ct);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Bookmark delete deferred for {Identifier}", nutrientIdentifier);
            }
        }

        /// <summary>
        /// Each API failure is swallowed so that one bad call does not stop the rest, and failed
        /// rows keep their flags for the next load. A row that was added and then deleted while
        /// offline is created in the first pass and deleted in the second. All changes are saved
        /// together at the end.
        /// </summary>
        private async Task FlushPendingAsync(int presentationId, CancellationToken ct)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);

            var pending = await db.UserPdfBookmarks
                .Where(b => b.PresentationId == presentationId && b.IsPendingSync)
                .ToListAsync(ct);

            foreach (var bookmark in pending)
            {
                try
                {
                    var created = await _api.CreatePdfBookmarkAsync(
                        presentationId,
                        ToCreateRequest(bookmark.NutrientIdentifier, bookmark.Name, bookmark.Page));
                    bookmark.Id = created.Id;
                    bookmark.IsPendingSync = false;
                }
                catch { }
            }

            var pendingDeletes = await db.UserPdfBookmarks
                .Where(b => b.PresentationId == presentationId && b.IsPendingDelete)
                .ToListAsync(ct);

            foreach (var bookmark in pendingDeletes)
            {
                try
                {
                    await _api.DeletePdfBookmarkAsync(presentationId, bookmark.NutrientIdentifier);
                    db.UserPdfBookmarks.Remove(bookmark);
                }
                catch { }
            }

            await db.SaveChangesAsync(ct);
        }

        /// <summary>
        /// The page-index conversion is done by UserPdfBookmarkPages. SortKey reuses that index so
        /// the server's order follows page order.
        /// </summary>
        private static UserPdfBookmarkCreateRequest ToCreateRequest(string identifier, string name, int displayPage)
        {
            var pageIndex = UserPdfBookmarkPages.ToPageIndex(displayPage);
            return new UserPdfBookmarkCreateRequest
            {
                Identifier = identifier,
                PageIndex = pageIndex,
                Name = name,
                SortKey = pageIndex
            };
        }
    }
}
