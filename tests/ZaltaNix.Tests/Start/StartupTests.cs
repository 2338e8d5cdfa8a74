using System.Collections;
using System.Resources;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Start;

/// <summary>What App needs at start: its theme dictionaries where their pack URIs look, and logging that doesn't feed itself.</summary>
public class StartupTests
{
    [Fact]
    public void ThemeDictionaries_AreBuiltWhereTheirPackUrisLook()
    {
        using var reader = new ResourceReader(typeof(ZaltaNixPaths).Assembly.GetManifestResourceStream("ZaltaNix.g.resources")!);
        var names = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();

        // A pack URI's part (after "application:,,,/") is found under its path, lower case, with the compiled XAML's .baml extension.
        foreach (var pack in new[] { BrandResourceSwap.LightPack, BrandResourceSwap.DarkPack })
            Assert.Contains(Path.ChangeExtension(pack.Split(",,,/")[1], ".baml").ToLowerInvariant(), names);
    }

    [Fact]
    public async Task ALogLine_LeavesOneRow_NotTheDatabaseCommandsThatStoreIt()
    {
        using var temp = new TempDb();
        using (var db = temp.NewContext())
        {
            var services = new ServiceCollection();
            AppSetup.AddLoggingAndDatabase(services, new LogEnvironmentContext(), NullLoggerProvider.Instance,
                new SqliteConnectionStringBuilder(db.Database.GetConnectionString()).DataSource);
            using var provider = services.BuildServiceProvider();
            provider.GetRequiredService<ILoggerFactory>().CreateLogger("Startup").LogInformation("started");
            // The writer thread saves in the background; disposing the provider then drains what else it queued.
            for (var wait = 0; wait < 300 && !db.LogEntries.Any(); wait++)
                await Task.Delay(100);
        }

        using var check = temp.NewContext();
        Assert.Equal(["started"], check.LogEntries.Select(e => e.Message));
    }
}
