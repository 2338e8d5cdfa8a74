namespace ZaltaNix.Helpers;

/// <summary>Searches an exception together with everything it wraps.</summary>
public static class ExceptionWalk
{
    /// <summary>
    /// True when <paramref name="match"/> holds for the exception, any InnerException below it, or
    /// any member of an AggregateException at any depth. A null exception matches nothing.
    /// </summary>
    public static bool Any(Exception? exception, Func<Exception, bool> match)
    {
        ArgumentNullException.ThrowIfNull(match);
        if (exception is null)
            return false;
        if (match(exception))
            return true;
        if (exception is AggregateException aggregate)
        {
            foreach (var inner in aggregate.InnerExceptions)
            {
                if (Any(inner, match))
                    return true;
            }
            return false;
        }
        return Any(exception.InnerException, match);
    }
}
