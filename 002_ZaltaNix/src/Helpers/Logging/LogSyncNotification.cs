using System;

namespace ZaltaNix.Helpers.Logging;

/// <summary>
/// Aviso de que se alcanzó el umbral de subida temprana de logs.
/// </summary>
public static class LogSyncNotification
{
    /// <summary>
    /// Static event: subscribers stay referenced until they unsubscribe.
    /// </summary>
    public static event Action? ThresholdReached;

    public static void PostThresholdReached()
    {
        // Handler exceptions are swallowed, and a throwing handler stops later handlers in the
        // invocation list.
        try
        {
            ThresholdReached?.Invoke();
        }
        catch
        {
            // ignorar
        }
    }
}
