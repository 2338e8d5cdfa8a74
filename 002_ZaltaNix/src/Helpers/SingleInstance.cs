using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;

namespace ZaltaNix.Helpers;

/// <summary>The arguments of a later launch, handed to the running instance.</summary>
public sealed record SingleInstanceRequest(string[]? Args);

/// <summary>
/// Keeps one running copy of the app per data root. The owner holds a lock file in
/// <see cref="ZaltaNixPaths.LocalFolder"/> and listens on a named pipe derived from it; a later
/// launch hands its arguments over that pipe and exits.
/// </summary>
public sealed class SingleInstance : IDisposable
{
    /// <summary>
    /// The language-change and update restarts start the new process before the old one exits,
    /// so a launch first waits this long for the lock before handing its arguments over.
    /// </summary>
    private static readonly TimeSpan ExitingOwnerGrace = TimeSpan.FromSeconds(2);

    /// <summary>How long a launch whose hand-over found no listener waits for the exiting owner.</summary>
    private static readonly TimeSpan UnansweredOwnerWait = TimeSpan.FromSeconds(10);

    private const int HandOverTimeoutMs = 2000;

    private readonly string _lockPath;
    private readonly string _pipeName;
    private readonly CancellationTokenSource _stop = new();
    private readonly Lock _gate = new();
    private readonly List<SingleInstanceRequest> _pending = [];
    private FileStream? _lock;
    private Action<SingleInstanceRequest>? _handler;

    public SingleInstance()
    {
        _lockPath = Path.Combine(ZaltaNixPaths.LocalFolder, "instance.lock");
        var key = SHA256.HashData(Encoding.UTF8.GetBytes(_lockPath.ToUpperInvariant()));
        _pipeName = "ZaltaNix-" + Convert.ToHexString(key)[..16];
    }

    /// <summary>
    /// True when this process now owns the instance. False when another copy owns it and has
    /// been handed <paramref name="args"/>.
    /// </summary>
    public bool TryOwn(string[] args)
    {
        if (TryLock(ExitingOwnerGrace) || (!TryHandOver(args) && TryLock(UnansweredOwnerWait)))
        {
            _ = ListenAsync(_stop.Token);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Requests from later launches go to <paramref name="handler"/>, on a background thread;
    /// those that arrived before the call are handed on first.
    /// </summary>
    public void Subscribe(Action<SingleInstanceRequest> handler)
    {
        SingleInstanceRequest[] early;
        lock (_gate)
        {
            _handler = handler;
            early = [.. _pending];
            _pending.Clear();
        }

        foreach (var request in early)
            handler(request);
    }

    public void Dispose()
    {
        _stop.Cancel();
        _lock?.Dispose();
        _lock = null;
    }

    private bool TryLock(TimeSpan wait)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_lockPath)!);
        var until = DateTime.UtcNow + wait;
        while (true)
        {
            try
            {
                _lock = new FileStream(_lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            }
            catch (IOException) when (DateTime.UtcNow < until)
            {
                Thread.Sleep(100);
            }
            catch (IOException)
            {
                return false;
            }
        }
    }

    private bool TryHandOver(string[] args)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut);
            client.Connect(HandOverTimeoutMs);
            using var writer = new BinaryWriter(client, Encoding.UTF8, leaveOpen: true);
            writer.Write(args.Length);
            foreach (var arg in args)
                writer.Write(arg);
            writer.Flush();
            // The owner answers once the request is queued or handled.
            return client.ReadByte() == 1;
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    private async Task ListenAsync(CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            try
            {
                await using var server = new NamedPipeServerStream(
                    _pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(stop).ConfigureAwait(false);
                string[] args;
                using (var reader = new BinaryReader(server, Encoding.UTF8, leaveOpen: true))
                {
                    args = new string[reader.ReadInt32()];
                    for (var i = 0; i < args.Length; i++)
                        args[i] = reader.ReadString();
                }

                Dispatch(new SingleInstanceRequest(args));
                server.WriteByte(1);
                await server.FlushAsync(stop).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (IOException)
            {
                // A launch that went away mid-request is dropped; the next one is listened for.
            }
        }
    }

    private void Dispatch(SingleInstanceRequest request)
    {
        Action<SingleInstanceRequest>? handler;
        lock (_gate)
        {
            handler = _handler;
            if (handler is null)
            {
                _pending.Add(request);
                return;
            }
        }

        handler(request);
    }
}
