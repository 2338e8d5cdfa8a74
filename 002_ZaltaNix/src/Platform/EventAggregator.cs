using CommunityToolkit.Mvvm.Messaging;

namespace ZaltaNix.Platform;

/// <summary>
/// App-wide publish point for messages between parts that hold no reference to each other; it
/// sends through <see cref="WeakReferenceMessenger.Default"/>, so a listener registers there with
/// <c>WeakReferenceMessenger.Default.Register&lt;TMessage&gt;</c>.
/// </summary>
public static class EventAggregator
{
    /// <summary>Delivers the message to the current listeners; with none it is dropped.</summary>
    public static void Publish<TMessage>(TMessage message) where TMessage : class
    {
        ArgumentNullException.ThrowIfNull(message);
        WeakReferenceMessenger.Default.Send(message);
    }
}

/// <summary>A presentation's page asked to show a local PDF file (path on disk).</summary>
public sealed record OpenPdfFileMessage(string Path);
