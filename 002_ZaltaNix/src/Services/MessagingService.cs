using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

/// <summary>
/// Local-first messaging (SMS) mirror. Reads come from the cached SQLite
/// store (so the list renders instantly and works offline); the Sync* methods
/// refresh that cache from the API and report success/failure so callers can
/// show a warning while still serving cached data.
/// </summary>
public sealed class MessagingService
{
    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly ILogger<MessagingService> _logger;

    public MessagingService(
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
        ILogger<MessagingService> logger)
    {
        _api = api;
        _dbContextFactory = dbContextFactory;
        _logger = logger;
    }

    public async Task<List<SinchConversationEntity>> GetConversationsAsync(CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        return await db.SinchConversations
            .AsNoTracking()
            .OrderByDescending(c => c.LastMessageAt)
            .ToListAsync(ct);
    }

    public async Task<SinchConversationEntity?> GetConversationAsync(int conversationId, CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        return await db.SinchConversations.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == conversationId, ct);
    }

    /// <summary>
    /// Cached conversation for a specific Sinch contact (the one-thread-per-
    /// patient link), or null when none exists locally.
    /// </summary>
    public async Task<SinchConversationEntity?> FindConversationBySinchContactIdAsync(int sinchContactId, CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        return await db.SinchConversations.AsNoTracking()
            .FirstOrDefaultAsync(c => c.SinchContactId == sinchContactId, ct);
    }

    /// <summary>Refreshes the cached conversation list. Returns (success, data).</summary>
    public async Task<(bool Success, List<SinchConversationEntity> Data)> SyncConversationsAsync(CancellationToken ct = default)
    {
        try
        {
            // The API call takes no token, so cancellation only applies to the database steps
            // after it.
            var conversations = await _api.GetConversationsAsync();
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
            // Loads every cached conversation as tracked entities so ApplyTo changes are saved;
            // rows the server no longer returns are kept, not deleted.
            var existing = await db.SinchConversations.ToDictionaryAsync(c => c.Id, ct);
            foreach (var conv in conversations)
            {
                if (existing.TryGetValue(conv.Id, out var entity))
                    conv.ApplyTo(entity);
                else
                    db.SinchConversations.Add(conv.ToEntity());
            }
            await db.SaveChangesAsync(ct);

            // Reread from the store so the result includes cached rows the server omitted, newest
            // first.
            var data = await db.SinchConversations
                .AsNoTracking()
                .OrderByDescending(c => c.LastMessageAt)
                .ToListAsync(ct);
            return (true, data);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Sync conversations error");
            // On failure the list is empty rather than the cache; callers that want cached data
            // must call GetConversationsAsync themselves.
            return (false, new List<SinchConversationEntity>());
        }
    }

    public async Task<List<SinchMessageEntity>> GetMessagesAsync(int conversationId, CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        return await db.SinchMessages
            .AsNoTracking()
            .Where(m => m.ConversationId == conversationId)
            .OrderBy(m => m.SentAt)
            .ToListAsync(ct);
    }

    /// <summary>Refreshes cached messages for one conversation. Returns true on success.</summary>
    public async Task<bool> SyncMessagesAsync(int conversationId, CancellationToken ct = default)
    {
        try
        {
            var messages = await _api.GetMessagesAsync(conversationId);
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
            var existingIds = await db.SinchMessages
                .Where(m => m.ConversationId == conversationId)
                .Select(m => m.Id)
                .ToHashSetAsync(ct);

            // Messages are only ever added; edits or deletions on the server never reach rows
            // already cached.
            foreach (var msg in messages)
            {
                // Messages are matched on the resolved persistable id, not the raw DTO id, so this
                // key must agree with the id that ToEntity assigns for the same conversation or
                // every sync would insert duplicates.
                var key = msg.ResolvePersistableId(conversationId);
                if (!existingIds.Contains(key))
                {
                    db.SinchMessages.Add(msg.ToEntity(conversationId));
                    // Adding the key here also drops duplicates inside a single server batch, not
                    // just ones already stored.
                    existingIds.Add(key);
                }
            }
            await db.SaveChangesAsync(ct);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Sync messages error for conversation {Id}", conversationId);
            return false;
        }
    }

    /// <summary>Sends a message and caches the result locally. Null on failure.</summary>
    public async Task<SinchMessageEntity?> SendMessageAsync(int conversationId, string content, int? templateId = null, CancellationToken ct = default)
    {
        try
        {
            var dto = await _api.SendMessageAsync(conversationId, new SinchSendMessageRequest
            {
                Content = content,
                SinchTemplateId = templateId
            });

            // The message is cached only after the server accepts it; a failed send leaves nothing
            // local and returns null.
            var entity = dto.ToEntity(conversationId);
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
            db.SinchMessages.Add(entity);

            // A conversation not yet cached still gets the message row, but no preview update.
            var conv = await db.SinchConversations.FindAsync([conversationId], ct);
            if (conv is not null)
            {
                conv.LastMessageContent = content;
                // Uses the local clock, not the server's timestamp, so ordering by LastMessageAt
                // may differ slightly from the next sync until it overwrites this.
                conv.LastMessageAt = DateTime.UtcNow;
            }

            await db.SaveChangesAsync(ct);
            return entity;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Send message error");
            return null;
        }
    }

    /// <summary>
    /// Marks a conversation read on the server and in the local cache, returning
    /// the updated conversation. The local row is cleared FIRST (no await on the
    /// network in front of it) so the Messages badge drops the instant the thread
    /// is viewed; the server confirmation then reconciles lastReadAt. Falls back
    /// to the cached read state if the call or the refetch fails.
    /// </summary>
    public async Task<SinchConversationEntity?> MarkConversationAsReadAsync(int conversationId, CancellationToken ct = default)
    {
        // The local row is cleared before any network call so the unread badge drops at once; if
        // this ran after the API call, an offline or slow server would leave the thread showing
        // unread.
        await MarkLocallyReadAsync(conversationId, ct).ConfigureAwait(false);

        try
        {
            var response = await _api.MarkAsReadAsync(conversationId).ConfigureAwait(false);
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
            var entity = await db.SinchConversations.FindAsync([conversationId], ct).ConfigureAwait(false);
            if (entity is null)
            {
                entity = response.ToEntity();
                db.SinchConversations.Add(entity);
            }
            else
            {
                response.ApplyTo(entity);
            }
            await db.SaveChangesAsync(ct).ConfigureAwait(false);
            // Returns a fresh entity built from the response rather than the tracked row, so the
            // caller gets the server's view detached from this context.
            return response.ToEntity();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to mark conversation {Id} as read", conversationId);
            // On any failure the caller still gets the locally cleared row, or null when the
            // thread is not cached.
            return await GetConversationAsync(conversationId, ct).ConfigureAwait(false);
        }
    }

    private async Task MarkLocallyReadAsync(int conversationId, CancellationToken ct)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        var entity = await db.SinchConversations.FindAsync([conversationId], ct).ConfigureAwait(false);
        if (entity is null) return;

        entity.IsRead = true;
        entity.UnreadCount = 0;
        // ??= keeps an existing read time; only a thread never read before gets the local clock,
        // and the server response later overwrites it.
        entity.LastReadAt ??= DateTime.UtcNow;
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    public async Task<List<SinchTemplateEntity>> GetTemplatesAsync(CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var templates = await db.SinchTemplates.AsNoTracking().Where(t => t.IsActive).OrderBy(t => t.Name).ToListAsync(ct);

        // The server is consulted only when no active template is cached; once any exists, new or
        // changed templates are never fetched here.
        if (templates.Count == 0)
        {
            try
            {
                var remote = await _api.GetTemplatesAsync();
                if (remote.Count > 0)
                {
                    foreach (var t in remote)
                        db.SinchTemplates.Add(t.ToEntity());
                    await db.SaveChangesAsync(ct);

                    // Reread with the same filter so inactive templates just fetched are left out.
                    templates = await db.SinchTemplates.AsNoTracking().Where(t => t.IsActive).OrderBy(t => t.Name).ToListAsync(ct);
                }
            }
            catch (Exception ex)
            {
                // Fetch failures are only logged; the caller gets the empty list.
                _logger.LogWarning(ex, "Failed to fetch templates");
            }
        }

        return templates;
    }

    public async Task<string?> RenderTemplateAsync(int templateId, int sinchContactId, int? presentationId = null, CancellationToken ct = default)
    {
        try
        {
            var result = await _api.RenderTemplateAsync(templateId, new SinchRenderTemplateRequest
            {
                SinchContactId = sinchContactId,
                PresentationId = presentationId
            });
            // Null is returned both on failure and whenever the server's content is null.
            return result.Content;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Render template error");
            return null;
        }
    }

    /// <summary>
    /// Presentations this office may drop into a conversation as a backup
    /// link: every cached Presentation flagged <c>CanBeSharedViaText</c>.
    /// Returns <c>(Id, Name)</c> ordered by name for the picker.
    /// </summary>
    public async Task<IReadOnlyList<(int Id, string Name)>> GetShareablePresentationsAsync(CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var shareable = await db.Presentations
            .AsNoTracking()
            .Where(p => p.CanBeSharedViaText)
            .OrderBy(p => p.Name)
            .Select(p => new { p.Id, p.Name })
            .ToListAsync(ct);
        return shareable.ConvertAll(p => (p.Id, p.Name));
    }

    /// <summary>
    /// The public registration page URL the "Send Unregistered" expansion
    /// sends: the first non-blank registration URL among the Sinch
    /// configurations returned by the API. Returns null when nothing is
    /// configured or the call fails.
    /// </summary>
    public async Task<string?> GetRegistrationUrlAsync(CancellationToken ct = default)
    {
        try
        {
            var configs = await _api.GetSinchConfigurationsAsync().ConfigureAwait(false);
            var url = configs.Select(c => c.RegistrationUrl).FirstOrDefault(u => !string.IsNullOrWhiteSpace(u));
            // FirstOrDefault yields null when no config has a non-blank URL, and the check turns
            // that into the documented null.
            return string.IsNullOrWhiteSpace(url) ? null : url;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load Sinch registration URL");
            return null;
        }
    }

    /// <summary>
    /// Sinch contacts for the patient lookup, ordered by name.
    /// <para>
    /// Returns the cached contact table immediately when it is non-empty.
    /// </para>
    /// <para>
    /// When the table is empty (first launch or cache cleared) we
    /// fetch from the API and persist; this is the one path where the
    /// user has to wait, and the second return value reports whether
    /// that fetch failed.
    /// </para>
    /// </summary>
    public async Task<(List<SinchContactEntity> Contacts, bool SyncFailed)>
        GetOrSyncContactsAsync(CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var local = await db.SinchContacts
            .AsNoTracking()
            .OrderBy(c => c.Name)
            .ToListAsync(ct);

        // A non-empty cache is returned as is and never refreshed here, so contacts added on the
        // server after the first fill do not appear.
        if (local.Count > 0)
        {
            return (local, false);
        }

        try
        {
            var remote = await _api.GetSinchContactsAsync()
                .ConfigureAwait(false);
            foreach (var c in remote)
                db.SinchContacts.Add(c.ToEntity());
            await db.SaveChangesAsync(ct).ConfigureAwait(false);

            var fresh = await db.SinchContacts
                .AsNoTracking()
                .OrderBy(c => c.Name)
                .ToListAsync(ct)
                .ConfigureAwait(false);
            return (fresh, false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to sync Sinch contacts");
            // local is empty on this path, so a failed first fetch gives an empty list with
            // SyncFailed true.
            return (local, true);
        }
    }

    /// <summary>
    /// Makes sure a contact has a Sinch conversation, creating one on demand
    /// (one thread per contact). Returns the cached entity, or null on failure.
    /// </summary>
    public async Task<SinchConversationEntity?> CreateConversationAsync(int sinchContactId, CancellationToken ct = default)
    {
        try
        {
            var response = await _api.CreateConversationAsync(new SinchCreateConversationRequest
            {
                SinchContactId = sinchContactId
            }).ConfigureAwait(false);

            var entity = response.ToEntity();
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
            // The server may return an existing thread for the contact, so an already cached row
            // is updated instead of inserted twice.
            var existing = await db.SinchConversations.FindAsync([entity.Id], ct).ConfigureAwait(false);
            if (existing is null)
                db.SinchConversations.Add(entity);
            else
                response.ApplyTo(existing);
            await db.SaveChangesAsync(ct).ConfigureAwait(false);
            // When the row already existed, this is the untracked entity built from the response,
            // not the row that was saved.
            return entity;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Create conversation failed for contact {Id}", sinchContactId);
            return null;
        }
    }
}
