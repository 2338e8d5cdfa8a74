/*
 * Writes log entries to the database without making the logging call wait: each entry goes into a
 * bounded queue, and a dedicated background thread drains it in batches, using a new context from
 * the factory for each batch. After each successful save, a running insert count is checked
 * against a clamped threshold, and a sync notification is posted when the count crosses it.
 * Dispose stops intake, waits briefly for the writer, then releases the queue.
 */
namespace ZaltaNix.Helpers;

using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers.Logging;

/// <summary>
/// Unified logger provider: bounded in-memory queue drained by a dedicated background thread
/// into <see cref="ZaltaNixDbContext"/>. Producers drop entries when the queue is full; the
/// consumer never blocks the producers.
/// </summary>
public sealed class DatabaseLoggerProvider : ILoggerProvider, ISupportExternalScope
{
    public static string AppVersion => AppVersionInfo.Short;

    public static string OsVersion => Environment.OSVersion.Version.ToString(3);

    /// <summary>
    /// Information, Warning, Error and Critical pass. None is numerically above Critical, so it has
    /// to be excluded explicitly.
    /// </summary>
    public static bool ShouldPersist(LogLevel level) =>
        level >= LogLevel.Information && level != LogLevel.None;

    /// <summary>Canonical level tokens stored with each log entry.</summary>
    public static string FormatLevel(LogLevel level) => level switch
    {
        LogLevel.Trace => "VERBOSE",
        LogLevel.Debug => "DEBUG",
        LogLevel.Information => "INFO",
        LogLevel.Warning => "WARNING",
        LogLevel.Error => "ERROR",
        LogLevel.Critical => "CRITICAL",
        _ => "DEBUG"
    };

    private const int BatchSize = 50;

    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly LogEnvironmentContext _env;
    /// <summary>
    /// TryAdd without a timeout returns false at once when 5000 entries are waiting, so a full
    /// queue drops the new entry instead of blocking the caller.
    /// </summary>
    private readonly BlockingCollection<LogEntryEntity> _queue = new(boundedCapacity: 5000);
    private readonly Thread _writerThread;
    private readonly object _thresholdGate = new();
    /// <summary>
    /// The threshold and _insertCount are both guarded by _thresholdGate, because the threshold is
    /// set by the configuring caller and read on the writer thread.
    /// </summary>
    private int _syncThreshold = LogSyncThreshold.Default;
    private int _insertCount;
    private bool _disposed;
    private IExternalScopeProvider? _scopeProvider;

    public DatabaseLoggerProvider(IDbContextFactory<ZaltaNixDbContext> dbContextFactory, LogEnvironmentContext env)
    {
        _dbContextFactory = dbContextFactory;
        _env = env;
        _writerThread = new Thread(WriterLoop) { IsBackground = true, Name = "LogEntryWriter" };
        _writerThread.Start();
    }

    public void SetUserContext(int? userId, int? teamId) => _env.SetUserContext(userId, teamId);

    /// <summary>Applies the settings value for the active-session telemetry row target.</summary>
    public void ConfigureSyncThreshold(int threshold)
    {
        lock (_thresholdGate)
            _syncThreshold = LogSyncThreshold.Clamp(threshold);
    }

    public void SetScopeProvider(IExternalScopeProvider scopeProvider) => _scopeProvider = scopeProvider;

    public ILogger CreateLogger(string categoryName) => new DatabaseLogger(categoryName, this);

    internal void Enqueue(LogEntryEntity entry)
    {
        // After Dispose, the flag and the two catches turn a late log call into a no-op rather
        // than an exception.
        if (_disposed) return;
        try
        {
            _queue.TryAdd(entry);
        }
        catch (ObjectDisposedException)
        {
        }
        catch (InvalidOperationException)
        {
        }
    }

    internal LogEnvironmentContext Env => _env;
    internal IExternalScopeProvider? ScopeProvider => _scopeProvider;

    private void WriterLoop()
    {
        var batch = new List<LogEntryEntity>(BatchSize);
        // This blocks until an entry arrives and ends only once CompleteAdding has been called and
        // the queue is empty. TryTake then adds whatever is already waiting, without blocking: 120
        // queued entries are saved as 50, 50 and 20.
        foreach (var entry in _queue.GetConsumingEnumerable())
        {
            batch.Add(entry);
            while (batch.Count < BatchSize && _queue.TryTake(out var extra))
                batch.Add(extra);
            // A failed save loses the whole batch and leaves the insert count unchanged; the loop
            // carries on with later entries.
            try
            {
                using var db = _dbContextFactory.CreateDbContext();
                db.ChangeTracker.AutoDetectChangesEnabled = false;
                db.LogEntries.AddRange(batch);
                db.SaveChanges();
                NoteInserts(batch.Count);
            }
            catch
            {
                /* Never crash the writer thread. */
            }

            batch.Clear();
        }
    }

    /// <summary>Signals a sync once the inserted rows cross the telemetry row target while the app is running.</summary>
    private void NoteInserts(int count)
    {
        bool shouldSignal;
        lock (_thresholdGate)
        {
            var previous = _insertCount;
            _insertCount += count;
            shouldSignal = LogSyncThreshold.Crossed(previous, count, _syncThreshold);
        }

        // The notification is posted after the lock is released, so its handlers never run while
        // _thresholdGate is held.
        if (shouldSignal)
            LogSyncNotification.PostThresholdReached();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _queue.CompleteAdding();
        // Waits at most two seconds; entries still unwritten after that are not waited for.
        _writerThread.Join(TimeSpan.FromSeconds(2));
        _queue.Dispose();
    }
}
