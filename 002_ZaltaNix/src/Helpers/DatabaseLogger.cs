/*
 * Turns each log call into a LogEntryEntity and passes it to the provider's Enqueue instead of
 * writing it directly. Log first checks the provider's ShouldPersist gate. It then builds the
 * message text and gathers context values from the provider's scope provider. Values from the
 * ambient LogContext are laid over those scope values. The merged context is serialized into
 * Metadata, and environment and process-memory snapshots are attached to the entry. BeginScope and
 * CollectContext both use the provider's ScopeProvider, so when that is null, scopes are ignored
 * and no scope context is recorded.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers.Logging;

namespace ZaltaNix.Helpers;

/// <summary>
/// Logger that hands entries to the <see cref="DatabaseLoggerProvider"/> queue for persistence.
/// </summary>
internal sealed class DatabaseLogger : ILogger
{
    private readonly string _category;
    private readonly DatabaseLoggerProvider _provider;

    public DatabaseLogger(string category, DatabaseLoggerProvider provider)
    {
        _category = category;
        _provider = provider;
    }

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull
    {
        // A null ScopeProvider yields a null scope, and CollectContext then finds nothing.
        return _provider.ScopeProvider?.Push(state);
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return DatabaseLoggerProvider.ShouldPersist(logLevel);
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        var message = formatter(state, exception);
        if (exception != null)
        {
            // The exception's ToString output is appended on a new line, so the exception details
            // are stored even when the formatter ignores the exception.
            message += $"\n{exception}";
        }

        // Cap message size
        if (message.Length > 4000)
        {
            // Truncation happens after the exception text is added, so a long exception can be cut
            // off. For example, a 3990-character message plus 50 characters of exception keeps
            // only the first 4000 characters.
            message = message.Substring(0, 4000);
        }

        var env = _provider.Env.Snapshot();
        var context = CollectContext();

        // Ambient context wins over scope values
        var ambient = LogContextAmbient.Value;
        if (ambient != null && !ambient.IsEmpty)
        {
            // These writes come after CollectContext, so an ambient key replaces any scope value
            // with the same key.
            foreach (var pair in ambient.ToScopeDictionary())
            {
                context[pair.Key] = pair.Value;
            }
        }

        var metadata = LogMetadataSerializer.Serialize(context, 2000);
        var memory = ProcessMemorySnapshot.Current();

        // The timestamp is UTC Unix milliseconds. AppVersion falls back to the provider's static
        // value when the snapshot has none.
        _provider.Enqueue(new LogEntryEntity
        {
            Uuid = Guid.NewGuid().ToString(),
            Level = DatabaseLoggerProvider.FormatLevel(logLevel),
            Message = message,
            Category = _category,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            AppVersion = env.AppVersion ?? DatabaseLoggerProvider.AppVersion,
            OsVersion = env.OsVersion,
            Platform = env.Platform,
            UserId = env.UserId,
            TeamId = env.TeamId,
            Metadata = metadata,
            MemoryUsageBytes = memory.UsageBytes,
            MemoryAvailableBytes = memory.AvailableBytes,
            IsSynced = false
        });
    }

    /// <summary>
    /// Collects context values from the active logging scopes.
    /// </summary>
    private Dictionary<string, object> CollectContext()
    {
        var values = new Dictionary<string, object>(StringComparer.Ordinal);
        var scopeProvider = _provider.ScopeProvider;
        if (scopeProvider == null)
        {
            return values;
        }

        // Later writes overwrite earlier ones, so a key found in several scopes keeps the value
        // from the last scope visited.
        scopeProvider.ForEachScope((scope, target) =>
        {
            if (scope is LogContext context)
            {
                foreach (var pair in context.ToScopeDictionary())
                {
                    target[pair.Key] = pair.Value;
                }
            }
            else if (scope is IEnumerable<KeyValuePair<string, object>> pairs)
            {
                foreach (var pair in pairs)
                {
                    // Plain key/value scopes contribute only keys that IsContextKey accepts, while
                    // LogContext scopes contribute all their pairs.
                    if (LogContextKeys.IsContextKey(pair.Key))
                    {
                        target[pair.Key] = pair.Value;
                    }
                }
            }
        }, values);

        return values;
    }
}
