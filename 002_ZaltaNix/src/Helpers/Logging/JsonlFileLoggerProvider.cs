/*
 * Implements a logging provider that writes each enabled entry twice: as one JSON object per line
 * to the .jsonl file, and as a short readable line to a companion .log file, with an optional
 * extra text file. Loggers from CreateLogger pass every call to the provider's Write. Write takes
 * an environment snapshot from LogEnvironmentContext, merges the ambient LogContext with the
 * context keys found in external scopes, and removes the template and context keys from the state.
 * BeginScope pushes recognized context onto LogContextAmbient as well as onto the external scope
 * provider, and returns one disposable that undoes both. All file output happens under one lock,
 * and writes that arrive after Dispose are dropped.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Helpers.Logging;

public sealed class JsonlFileLoggerProvider : ILoggerProvider, ISupportExternalScope
{
    /// <summary>
    /// Null values are left out, so an absent eventId, exception, ctx or state never appears as a
    /// key. No indentation keeps each entry on a single line, which the JSON-lines format needs.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false,
    };

    /// <summary>
    /// Guards the three writers and _disposed together, so lines from concurrent threads never
    /// interleave and no line reaches a disposed writer.
    /// </summary>
    private readonly object _lock = new();
    private readonly string _jsonlPath;
    private readonly string _textPath;
    private readonly string? _repoTextPath;
    private readonly LogEnvironmentContext _env;
    /// <summary>
    /// Each writer stays null if opening failed in the constructor; WriteLine then appends straight
    /// to the matching path instead.
    /// </summary>
    private readonly StreamWriter? _jsonlWriter;
    private readonly StreamWriter? _textWriter;
    private readonly StreamWriter? _repoTextWriter;
    /// <summary>
    /// Assigned through ISupportExternalScope. While it is null, ctx holds only the ambient context
    /// and BeginScope pushes nothing external.
    /// </summary>
    private IExternalScopeProvider? _scopeProvider;
    private bool _disposed;

    /// <param name="repoTextPath">
    /// Optional second human-readable log that receives the same text lines.
    /// </param>
    public JsonlFileLoggerProvider(string jsonlPath, LogEnvironmentContext env, string? repoTextPath = null)
    {
        _jsonlPath = jsonlPath;
        // The text log sits beside the JSON log with its extension swapped, e.g. "logs/app.jsonl"
        // gives "logs/app.log".
        _textPath = Path.ChangeExtension(jsonlPath, ".log");
        _repoTextPath = repoTextPath;
        _env = env;

        StreamWriter? jsonlWriter = null;
        StreamWriter? textWriter = null;
        StreamWriter? repoTextWriter = null;
        try
        {
            var dir = Path.GetDirectoryName(jsonlPath);
            // GetDirectoryName yields an empty string for a bare file name, so a directory is
            // created only when the path names one.
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            if (!File.Exists(_jsonlPath)) File.WriteAllText(_jsonlPath, string.Empty);
            // The banner is written only when the text file is new, so later runs append below the
            // existing lines.
            if (!File.Exists(_textPath)) File.WriteAllText(_textPath, $"=== Log started {DateTime.Now:O} (human-readable companion to {Path.GetFileName(_jsonlPath)}) ==={Environment.NewLine}");

            jsonlWriter = OpenAppend(_jsonlPath);
            textWriter = OpenAppend(_textPath);
            if (!string.IsNullOrEmpty(_repoTextPath))
                repoTextWriter = OpenAppend(_repoTextPath);
        }
        catch
        {
            // If any step fails, every writer opened so far is closed and all three are left null,
            // so the constructor does not throw from here and every write uses the per-line append
            // fallback.
            jsonlWriter?.Dispose();
            textWriter?.Dispose();
            repoTextWriter?.Dispose();
            jsonlWriter = null;
            textWriter = null;
            repoTextWriter = null;
        }

        _jsonlWriter = jsonlWriter;
        _textWriter = textWriter;
        _repoTextWriter = repoTextWriter;
    }

    private static StreamWriter OpenAppend(string path)
    {
        // FileShare.ReadWrite lets other readers open the file while it is held. AutoFlush is off
        // because WriteLine flushes once after each line itself.
        var fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        return new StreamWriter(fs, System.Text.Encoding.UTF8) { AutoFlush = false };
    }

    public string LogFilePath => _jsonlPath;

    public string TextLogFilePath => _textPath;

    public void SetScopeProvider(IExternalScopeProvider scopeProvider)
    {
        _scopeProvider = scopeProvider;
    }

    public ILogger CreateLogger(string categoryName) => new JsonlFileLogger(categoryName, this);

    public void Dispose()
    {
        // The first call closes the writers and later calls return at once. Because Write checks
        // _disposed under the same lock, nothing is written after disposal.
        lock (_lock)
        {
            if (_disposed) return;
            _disposed = true;
            _jsonlWriter?.Dispose();
            _textWriter?.Dispose();
            _repoTextWriter?.Dispose();
        }
    }

    /// <summary>
    /// Both line forms are built outside the lock and only written inside it. Example: Information,
    /// category "ZaltaNix.Services.Sync", message "done", eventId 0 gives JSON with ts, level,
    /// category, message and env, with eventId left out because 0 maps to null. The text line is
    /// "[14:03:07.125] [Information] Services.Sync: done". Any exception from the snapshot,
    /// serialization or file output is swallowed.
    /// </summary>
    internal void Write(LogLevel level, string category, EventId eventId, string message, Exception? exception, object? state)
    {
        try
        {
            var snapshot = _env.Snapshot();
            var ambient = CollectContext();
            var flattenedState = FlattenState(state);

            var jsonLine = JsonSerializer.Serialize(new Dictionary<string, object?>(StringComparer.Ordinal)
            {
                ["ts"] = DateTimeOffset.Now.ToString("O"),
                ["level"] = level.ToString(),
                ["category"] = category,
                ["message"] = message,
                ["eventId"] = eventId.Id == 0 ? null : eventId.Id,
                ["exception"] = exception?.ToString(),
                ["env"] = snapshot.ToJsonObject(),
                ["ctx"] = ambient.Count == 0 ? null : ambient,
                ["state"] = flattenedState is null || flattenedState.Count == 0 ? null : flattenedState,
            }, JsonOptions);

            // The text line carries only local clock time, with no date. An exception follows on
            // the next lines through its full ToString.
            var text = $"[{DateTime.Now:HH:mm:ss.fff}] [{level}] {ShortCategory(category)}: {message}";
            if (exception is not null)
                text += $"{Environment.NewLine}{exception}";

            lock (_lock)
            {
                if (_disposed) return;
                WriteLine(_jsonlWriter, _jsonlPath, jsonLine);
                WriteLine(_textWriter, _textPath, text);
                // The extra text log is written only when a path was given. If its writer failed
                // to open, the fallback appends to that path directly.
                if (!string.IsNullOrEmpty(_repoTextPath))
                    WriteLine(_repoTextWriter, _repoTextPath!, text);
            }
        }
        catch
        {
            // Logging must never cascade into a double crash.
        }
    }

    /// <summary>
    /// Flushing after every line keeps the files current if the process ends abruptly. With no
    /// writer, File.AppendAllText opens, appends and closes the file for each line.
    /// </summary>
    private static void WriteLine(StreamWriter? writer, string path, string line)
    {
        if (writer is not null)
        {
            writer.WriteLine(line);
            writer.Flush();
            return;
        }

        File.AppendAllText(path, line + Environment.NewLine);
    }

    /// <summary>
    /// Used for the text line only: "ZaltaNix.Helpers.Foo" becomes "Helpers.Foo" and other
    /// categories pass unchanged. The JSON keeps the full name.
    /// </summary>
    private static string ShortCategory(string category)
    {
        const string prefix = "ZaltaNix.";
        return category.StartsWith(prefix, StringComparison.Ordinal) ? category[prefix.Length..] : category;
    }

    /// <summary>
    /// Starts from the ambient LogContext, then applies each external scope in the order
    /// ForEachScope reports them, so a later scope overwrites an earlier value for the same key.
    /// From key/value scopes only the nine context keys are copied; LogContext scopes add all their
    /// set fields; scopes of other types are ignored.
    /// </summary>
    private Dictionary<string, object?> CollectContext()
    {
        var dict = new Dictionary<string, object?>(StringComparer.Ordinal);

        var ambient = LogContextAmbient.Value;
        if (ambient is not null && !ambient.IsEmpty)
        {
            foreach (var kv in ambient.ToScopeDictionary())
                dict[kv.Key] = kv.Value;
        }

        // The dictionary is passed as the callback state rather than captured by the lambda.
        _scopeProvider?.ForEachScope((scope, state) =>
        {
            switch (scope)
            {
                case IEnumerable<KeyValuePair<string, object?>> kvs:
                    foreach (var kv in kvs)
                    {
                        if (LogContextKeys.IsContextKey(kv.Key))
                            state[kv.Key] = kv.Value;
                    }
                    break;
                case LogContext ctx:
                    foreach (var kv in ctx.ToScopeDictionary())
                        state[kv.Key] = kv.Value;
                    break;
            }
        }, dict);

        return dict;
    }

    /// <summary>
    /// Example: template "Saved {Count} items" with Count 3 yields {"Count":3}. The
    /// "{OriginalFormat}" entry is skipped, and so are context keys, since they already reach ctx.
    /// Exception values are reduced to their Message. Null is returned for state that is not
    /// key/value pairs, or when nothing remains, so the state field is left out.
    /// </summary>
    private static Dictionary<string, object?>? FlattenState(object? state)
    {
        if (state is null) return null;
        if (state is IEnumerable<KeyValuePair<string, object?>> kvs)
        {
            var d = new Dictionary<string, object?>(StringComparer.Ordinal);
            foreach (var kv in kvs)
            {
                if (kv.Key == "{OriginalFormat}" || LogContextKeys.IsContextKey(kv.Key))
                    continue;
                d[kv.Key] = kv.Value is Exception ex ? ex.Message : kv.Value;
            }
            return d.Count == 0 ? null : d;
        }
        return null;
    }

    private sealed class JsonlFileLogger : ILogger
    {
        private readonly string _category;
        private readonly JsonlFileLoggerProvider _provider;

        public JsonlFileLogger(string category, JsonlFileLoggerProvider provider)
        {
            _category = category;
            _provider = provider;
        }

        /// <summary>
        /// A LogContext is pushed onto the ambient store as it is. Key/value state is pushed only
        /// when TryFromDict finds at least one field. The raw state also goes to the external scope
        /// provider when one is set. The result undoes whichever pushes happened, and is null when
        /// none did.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull
        {
            IDisposable? ctxScope = null;
            if (state is LogContext ctx)
            {
                ctxScope = LogContextAmbient.Push(ctx);
            }
            else if (state is IEnumerable<KeyValuePair<string, object?>> kvs)
            {
                // A repeated key in the state makes ToDictionary throw here, before anything is
                // pushed.
                var dict = kvs.ToDictionary(k => k.Key, v => v.Value, StringComparer.Ordinal);
                if (TryFromDict(dict, out var logCtx))
                    ctxScope = LogContextAmbient.Push(logCtx);
            }

            var scope = _provider._scopeProvider?.Push(state);
            if (ctxScope is null) return scope;
            if (scope is null) return ctxScope;
            return new CombinedScope(ctxScope, scope);
        }

        /// <summary>
        /// A string field is taken only when its value is already a string; numeric fields go
        /// through AsInt. The method returns false when all nine fields end up null.
        /// </summary>
        private static bool TryFromDict(Dictionary<string, object?> d, out LogContext ctx)
        {
            ctx = new LogContext
            {
                ScreenName = d.GetValueOrDefault(LogContextKeys.ScreenName) as string,
                DeviceSessionUuid = d.GetValueOrDefault(LogContextKeys.DeviceSessionUuid) as string,
                PresentationId = AsInt(d.GetValueOrDefault(LogContextKeys.PresentationId)),
                LrEventId = AsInt(d.GetValueOrDefault(LogContextKeys.LrEventId)),
                LrAttendeeId = d.GetValueOrDefault(LogContextKeys.LrAttendeeId) as string,
                UserContactId = AsInt(d.GetValueOrDefault(LogContextKeys.UserContactId)),
                ErrorCode = AsInt(d.GetValueOrDefault(LogContextKeys.ErrorCode)),
                ErrorDomain = d.GetValueOrDefault(LogContextKeys.ErrorDomain) as string,
                DurationMs = AsInt(d.GetValueOrDefault(LogContextKeys.DurationMs)),
            };
            return !ctx.IsEmpty;
        }

        /// <summary>
        /// An int is used directly and a long is cast. Anything else is parsed from ToString, so
        /// "42" gives 42, and "abc" or null gives null.
        /// </summary>
        private static int? AsInt(object? value) => value switch
        {
            int i => i,
            long l => (int)l,
            _ => int.TryParse(value?.ToString(), out var parsed) ? parsed : null,
        };

        /// <summary>
        /// Only None is rejected; no other level filtering happens here.
        /// </summary>
        public bool IsEnabled(LogLevel level) => level != LogLevel.None;

        public void Log<TState>(
            LogLevel level,
            EventId eventId,
            TState state,
            Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(level)) return;
            var message = formatter(state, exception);
            // The raw state is passed along with the formatted message so that FlattenState can
            // pull out the structured arguments.
            _provider.Write(level, _category, eventId, message, exception, state);
        }
    }

    private sealed class CombinedScope : IDisposable
    {
        private readonly IDisposable? _a;
        private readonly IDisposable? _b;
        private bool _disposed;

        public CombinedScope(IDisposable? a, IDisposable? b)
        {
            _a = a;
            _b = b;
        }

        /// <summary>
        /// Disposes the external scope first and the ambient one second, reversing the push order
        /// in BeginScope. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _b?.Dispose();
            _a?.Dispose();
        }
    }
}
