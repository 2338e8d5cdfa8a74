/*
 * Adds ILogger helpers that wrap a single log call in a scope built from a LogContext, so the
 * context is attached to that entry only. The scope is passed as a key/value dictionary, which
 * JsonlFileLogger.BeginScope turns back into a LogContext for the ambient store.
 */
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Helpers.Logging;

/// <summary>Scope + ambient context helpers for forensic <see cref="ILogger"/> calls.</summary>
public static class LogContextExtensions
{
    public static IDisposable? BeginLogContext(this ILogger logger, LogContext context)
    {
        // Returns null for a null or empty context. A using block over null does nothing, so
        // LogWithContext still logs.
        if (context is null || context.IsEmpty) return null;
        return logger.BeginScope(context.ToScopeDictionary());
    }

    public static void LogWithContext(
        this ILogger logger,
        LogLevel level,
        LogContext context,
        Exception? exception,
        string message,
        params object?[] args)
    {
        // The scope is disposed right after the one call, so the context does not carry over to
        // later entries.
        using (logger.BeginLogContext(context))
        {
            logger.Log(level, exception, message, args);
        }
    }

    public static void LogInformation(this ILogger logger, LogContext context, string message, params object?[] args)
        => logger.LogWithContext(LogLevel.Information, context, null, message, args);

    public static void LogDebug(this ILogger logger, LogContext context, string message, params object?[] args)
        => logger.LogWithContext(LogLevel.Debug, context, null, message, args);

    public static void LogWarning(this ILogger logger, LogContext context, Exception? ex, string message, params object?[] args)
        => logger.LogWithContext(LogLevel.Warning, context, ex, message, args);

    public static void LogError(this ILogger logger, LogContext context, Exception? ex, string message, params object?[] args)
        => logger.LogWithContext(LogLevel.Error, context, ex, message, args);
}
