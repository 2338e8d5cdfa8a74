/*
 * Shared fixtures for service tests: TempDb gives each test its own migrated SQLite file with a
 * context factory over it, FakeSettings stands in for ISettingsService by routing each interface
 * call to a dictionary, and FixedConnectivity reports a constant connection state. Tests seed rows
 * through NewContext and hand Factory to the services under test.
 */
using System.Reflection;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Contracts;
using ZaltaNix.Data;

namespace ZaltaNix.Tests.Services;

/// <summary>A new SQLite file migrated through ZaltaNixDbContext, as the app opens its database.</summary>
public sealed class TempDb : IDisposable
{
    /// <summary>
    /// A GUID in the file name keeps tests that run at the same time from sharing a database file.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"zaltanix-{Guid.NewGuid():N}.db");

    public TempDb()
    {
        Options = new DbContextOptionsBuilder<ZaltaNixDbContext>().UseSqlite($"Data Source={_path}").Options;
        using var db = NewContext();
        // Migrate runs before Factory is set, so every context the factory creates sees the full
        // schema.
        db.Database.Migrate();
        Factory = new ContextFactory(Options);
    }

    public DbContextOptions<ZaltaNixDbContext> Options { get; }
    public IDbContextFactory<ZaltaNixDbContext> Factory { get; }

    public ZaltaNixDbContext NewContext() => new(Options);

    public void Dispose()
    {
        // Pooled connections can keep the file open; clearing the pools first lets File.Delete
        // remove it.
        SqliteConnection.ClearAllPools();
        File.Delete(_path);
    }

    private sealed class ContextFactory(DbContextOptions<ZaltaNixDbContext> options) : IDbContextFactory<ZaltaNixDbContext>
    {
        public ZaltaNixDbContext CreateDbContext() => new(options);
    }
}

/// <summary>
/// Settings held in a dictionary: a property reads the entry named after it, GetValue and
/// SetValueAsync read and write entries by key; anything missing reads as its default.
/// </summary>
public class FakeSettings : DispatchProxy
{
    public Dictionary<string, object?> Values { get; private set; } = new();

    public static ISettingsService Create(Dictionary<string, object?> values)
    {
        // DispatchProxy.Create returns the proxy typed as the interface; casting it back through
        // object reaches the FakeSettings instance so its Values can be set.
        var settings = Create<ISettingsService, FakeSettings>();
        ((FakeSettings)(object)settings).Values = values;
        return settings;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        var name = method!.Name;
        if (name.StartsWith("get_"))
            return Values.TryGetValue(name[4..], out var v) ? v : Default(method.ReturnType);
        if (name.StartsWith("set_"))
        {
            Values[name[4..]] = args![0];
            return null;
        }
        switch (name)
        {
            case "GetValue":
                // A missing key returns the caller's second argument, the fallback value.
                return Values.TryGetValue((string)args![0]!, out var value) ? value : args[1];
            case "SetValueAsync":
                Values[(string)args![0]!] = args[1];
                return Task.CompletedTask;
            case "ClearApiTokenAsync":
                Values.Remove("ApiToken");
                return Task.CompletedTask;
            case "GetUserContactsSyncedAt":
                // Falls back to a boxed 0L when no sync timestamp is stored.
                return Values.TryGetValue("UserContactsSyncedAt", out var at) ? at : 0L;
        }
        // Any other method returning Task completes at once; the rest return their type's default.
        return method.ReturnType == typeof(Task) ? Task.CompletedTask : Default(method.ReturnType);
    }

    /// <summary>
    /// void is excluded because Activator cannot create it; reference types read as null.
    /// </summary>
    private static object? Default(Type type) =>
        type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
}

/// <summary>A connectivity state that stays as it was made.</summary>
public sealed class FixedConnectivity(bool isConnected) : IConnectivityService
{
    public bool IsConnected => isConnected;

    /// <summary>
    /// The empty accessors drop every subscriber, so the event is never raised.
    /// </summary>
    public event EventHandler<bool>? ConnectivityChanged { add { } remove { } }

    public void ReconcileFromOs()
    {
    }
}
