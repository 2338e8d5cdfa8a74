/*
 * Keeps an in-app notification feed in an ObservableCollection, newest first and capped at 100
 * entries, and mirrors it to the AppNotifications table when a DB factory was injected. Each
 * mutating call updates memory synchronously and raises change notifications for UnreadCount (and,
 * in most cases, Notifications). It then starts a discarded background task that writes the same
 * change to the database and logs any failure. LoadAsync replaces memory with the newest stored
 * rows. Without a DB factory the service runs in memory only, and every persistence step returns
 * early.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data;
using ZaltaNix.Models;

namespace ZaltaNix.Services;

/// <summary>
/// 輕量級 app 內通知服務。
/// 記錄「下載失敗」與內容更新事件,持久化到 DB 不因 app 重啟而遺失。
/// 可用 <see cref="Shared"/> 靜態實例存取(已啟動主機後)。
/// </summary>
public sealed class AppNotificationService : ObservableObject
{
    /// <summary>
    /// Each constructor assigns itself here, so Shared is whichever instance was built last. The
    /// initializer supplies a memory-only instance until another constructor runs.
    /// </summary>
    public static AppNotificationService Shared { get; private set; } = new();

    private readonly IDbContextFactory<ZaltaNixDbContext>? _dbFactory;
    private readonly Microsoft.Extensions.Logging.ILogger<AppNotificationService>? _logger;
    /// <summary>
    /// This cap is shared by the in-memory list, the load query and the database trim.
    /// </summary>
    private const int MaxStored = 100;

    private readonly System.Collections.ObjectModel.ObservableCollection<AppNotificationData> _notifications = new();

    /// <summary>無參建構子,不帶 DB,只保留記憶體中的通知。</summary>
    public AppNotificationService() => Shared = this;

    /// <summary>DI 用建構子,帶入 DB factory 與 logger。</summary>
    public AppNotificationService(
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        Microsoft.Extensions.Logging.ILogger<AppNotificationService> logger)
    {
        _dbFactory = dbFactory;
        _logger    = logger;
        Shared     = this;
    }

    public System.Collections.Generic.IReadOnlyList<AppNotificationData> Notifications => _notifications;
    /// <summary>
    /// The count is computed by scanning the list on every read. Because of this, it has to be
    /// re-raised by hand after any change to the list or to IsRead.
    /// </summary>
    public int UnreadCount => _notifications.Count(n => !n.IsRead);

    // ── 啟動時從 DB 載入歷史 ─────────────────────────────────────────────────

    public async System.Threading.Tasks.Task LoadAsync(System.Threading.CancellationToken ct = default)
    {
        if (_dbFactory is null) return;
        try
        {
            // There is no ConfigureAwait(false) here because the continuation goes on to edit the
            // observable collection and must resume on the captured context.
            await using var db = await _dbFactory.CreateDbContextAsync(ct);
            var entries = await db.AppNotifications.AsNoTracking()
                .OrderByDescending(n => n.CreatedAtUtc)
                .Take(MaxStored)
                .ToListAsync(ct);

            // Clear runs only after the query has succeeded, so a failed load is logged and leaves
            // the current list untouched. On success, memory is replaced by the newest 100 rows.
            _notifications.Clear();
            // ToData marks the stored CreatedAtUtc as UTC, which matches how PersistInsertAsync
            // writes it.
            foreach (var e in entries)
                _notifications.Add(ToData(e));

            OnPropertyChanged(nameof(UnreadCount));
            OnPropertyChanged(nameof(Notifications));
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "AppNotificationService.LoadAsync failed");
        }
    }

    // ── 公開 API(同步安排 in-memory + 背景持久化)──────────────────────────

    public void Add(AppNotificationData notification)
    {
        // Inserting at index 0 keeps the newest item first, and trimming from the end drops the
        // oldest. For example, adding a 101st item removes the one left at index 100.
        _notifications.Insert(0, notification);
        while (_notifications.Count > MaxStored)
            _notifications.RemoveAt(_notifications.Count - 1);

        OnPropertyChanged(nameof(UnreadCount));
        OnPropertyChanged(nameof(Notifications));
        // The discarded task catches its own exceptions, so a database failure never reaches the
        // caller and the item stays in memory.
        _ = PersistInsertAsync(notification);
    }

    /// <summary>
    /// Captions are fixed English text. Category holds a key string, and presentationId may be
    /// null.
    /// </summary>
    public void AddDownloadFailed(string presentationName, int? presentationId = null) =>
        Add(new AppNotificationData
        {
            Title            = "Download failed",
            Body             = "\"" + presentationName + "\" could not be downloaded. Tap to retry.",
            Category         = "downloadFailed",
            PresentationId   = presentationId,
            PresentationName = presentationName,
        });

    public void AddPresentationUpdated(string presentationName, int presentationId) =>
        Add(new AppNotificationData
        {
            Title            = "Presentation updated",
            Body             = "\"" + presentationName + "\" has been updated.",
            Category         = "presentationUpdated",
            PresentationId   = presentationId,
            PresentationName = presentationName,
        });

    /// <summary>
    /// No PresentationId is set, so it keeps the model's default.
    /// </summary>
    public void AddPresentationRemoved(string presentationName) =>
        Add(new AppNotificationData
        {
            Title            = "Presentation removed",
            Body             = "\"" + presentationName + "\" is no longer available.",
            Category         = "presentationRemoved",
            PresentationName = presentationName,
        });

    public void MarkAllRead()
    {
        // Every item is marked read in memory, while the database update touches only rows that
        // are still unread.
        foreach (var n in _notifications) n.IsRead = true;
        OnPropertyChanged(nameof(UnreadCount));
        OnPropertyChanged(nameof(Notifications));
        _ = PersistMarkAllReadAsync();
    }

    public void MarkRead(string id)
    {
        var n = _notifications.FirstOrDefault(x => x.Id == id);
        // An unknown id is ignored, with no change notification and no database write.
        if (n is null) return;
        n.IsRead = true;
        OnPropertyChanged(nameof(UnreadCount));
        // Only UnreadCount is raised because list membership does not change.
        _ = PersistMarkReadAsync(id);
    }

    public void Clear()
    {
        _notifications.Clear();
        OnPropertyChanged(nameof(UnreadCount));
        OnPropertyChanged(nameof(Notifications));
        _ = PersistClearAsync();
    }

    /// <summary>清除記憶體 + DB 中所有通知,供「清除離線資料」流程使用。</summary>
    public async System.Threading.Tasks.Task ClearPersistedAsync(System.Threading.CancellationToken ct = default)
    {
        // Memory is cleared synchronously before any await, so only the database delete runs after
        // ConfigureAwait(false). Unlike Clear, this lets the caller await the delete and pass a
        // cancellation token to it.
        _notifications.Clear();
        OnPropertyChanged(nameof(UnreadCount));
        OnPropertyChanged(nameof(Notifications));
        if (_dbFactory is null) return;
        try
        {
            await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
            await db.AppNotifications.ExecuteDeleteAsync(ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "AppNotificationService.ClearPersistedAsync failed");
        }
    }

    // ── 持久化 fire-and-forget helpers ──────────────────────────────────────

    private async System.Threading.Tasks.Task PersistInsertAsync(AppNotificationData n)
    {
        if (_dbFactory is null) return;
        try
        {
            // ConfigureAwait(false) is acceptable in the persistence helpers because they touch
            // only the database, never the collection.
            await using var db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
            // Local and UTC times are converted with ToUniversalTime, while an Unspecified time is
            // assumed to be UTC already. For example, 10:00 Local at UTC+8 is stored as 02:00 UTC.
            db.AppNotifications.Add(new Data.Entities.AppNotificationEntity
            {
                Id               = n.Id,
                Title            = n.Title,
                Body             = n.Body,
                Category         = n.Category,
                PresentationId   = n.PresentationId,
                PresentationName = n.PresentationName,
                IsRead           = n.IsRead,
                CreatedAtUtc     = n.CreatedAt.Kind != System.DateTimeKind.Unspecified
                                     ? n.CreatedAt.ToUniversalTime()
                                     : DateTime.SpecifyKind(n.CreatedAt, System.DateTimeKind.Utc),
            });
            // After saving, rows beyond the newest 100 by CreatedAtUtc are collected and deleted,
            // mirroring the in-memory cap. With 101 rows, Skip(100) yields one id.
            await db.SaveChangesAsync().ConfigureAwait(false);

            // 保留上限:刪掉超出 MaxStored 的舊紀錄
            var excess = await db.AppNotifications
                .OrderByDescending(x => x.CreatedAtUtc)
                .Skip(MaxStored)
                .Select(x => x.Id)
                .ToListAsync().ConfigureAwait(false);
            // ExecuteDeleteAsync issues one DELETE on the server and bypasses the change tracker.
            // It is skipped when the table is within the cap.
            if (excess.Count > 0)
                await db.AppNotifications
                    .Where(x => excess.Contains(x.Id))
                    .ExecuteDeleteAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "AppNotification insert failed id={Id}", n.Id);
        }
    }

    private async System.Threading.Tasks.Task PersistMarkReadAsync(string id)
    {
        if (_dbFactory is null) return;
        try
        {
            await using var db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
            // A single UPDATE is issued; an id with no matching row updates nothing.
            await db.AppNotifications
                .Where(x => x.Id == id)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.IsRead, true))
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "AppNotification mark-read failed id={Id}", id);
        }
    }

    private async System.Threading.Tasks.Task PersistMarkAllReadAsync()
    {
        if (_dbFactory is null) return;
        try
        {
            await using var db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
            await db.AppNotifications
                .Where(x => !x.IsRead)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.IsRead, true))
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "AppNotification mark-all-read failed");
        }
    }

    private async System.Threading.Tasks.Task PersistClearAsync()
    {
        if (_dbFactory is null) return;
        try
        {
            await using var db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
            // Deletes every row with no filter, matching the emptied in-memory list.
            await db.AppNotifications.ExecuteDeleteAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "AppNotification clear failed");
        }
    }

    // ── 轉換 ────────────────────────────────────────────────────────────────

    private static AppNotificationData ToData(Data.Entities.AppNotificationEntity e) => new()
    {
        Id               = e.Id,
        Title            = e.Title,
        Body             = e.Body,
        Category         = e.Category,
        PresentationId   = e.PresentationId,
        PresentationName = e.PresentationName,
        IsRead           = e.IsRead,
        CreatedAt        = DateTime.SpecifyKind(e.CreatedAtUtc, System.DateTimeKind.Utc),
    };
}
