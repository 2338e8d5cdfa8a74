using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Refit;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Serialization;
using ZaltaNix.Services;

namespace ZaltaNix;

/// <summary>The parts of App's service setup that load no WPF type.</summary>
internal static class AppSetup
{
    /// <summary>
    /// Logging at Debug to the session log and the database, and the database itself. EF Core's own logging starts at
    /// Warning: each command it logs at Information would be stored as a log row, whose insert logs another.
    /// </summary>
    public static void AddLoggingAndDatabase(
        IServiceCollection services, LogEnvironmentContext logEnvironment, ILoggerProvider fileLog, string databasePath)
    {
        services.AddLogging(logging =>
        {
            logging.SetMinimumLevel(LogLevel.Debug);
            logging.AddFilter("Microsoft.EntityFrameworkCore", LogLevel.Warning);
            logging.AddProvider(fileLog);
        });
        services.AddSingleton<ILoggerProvider>(sp =>
            new DatabaseLoggerProvider(sp.GetRequiredService<IDbContextFactory<ZaltaNixDbContext>>(), logEnvironment));

        services.AddDbContextFactory<ZaltaNixDbContext>(options =>
            options.UseSqlite($"Data Source={databasePath}"));
    }

    public static RefitSettings ApiSettings(IServiceProvider _) => new()
    {
        ContentSerializer = new SystemTextJsonContentSerializer(ApiJsonOptions.Create())
    };

    /// <summary>
    /// The API clients' pipeline: base address and timeout from the settings, each request rebased on the current
    /// endpoint (the region or environment may change after the client is built), then logging, auth, offline and
    /// resilience handlers.
    /// </summary>
    public static void AddApiClient(IHttpClientBuilder client) => client
        .ConfigureHttpClient((sp, http) =>
        {
            var settings = sp.GetRequiredService<ISettingsService>();
            http.BaseAddress = new Uri(settings.ApiEndpoint);
            http.Timeout = TimeSpan.FromSeconds(settings.DefaultTimeout);
        })
        .AddHttpMessageHandler(sp => new CurrentEndpointHandler(sp.GetRequiredService<ISettingsService>()))
        .AddHttpMessageHandler<LoggingHandler>()
        .AddHttpMessageHandler<AuthHeaderHandler>()
        .AddHttpMessageHandler<OfflineFailFastHandler>()
        .AddStandardResilienceHandler(HttpResiliencePolicy.Configure);

    private sealed class CurrentEndpointHandler(ISettingsService settings) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var endpoint = new Uri(settings.ApiEndpoint);
            request.RequestUri = new UriBuilder(request.RequestUri!)
            {
                Scheme = endpoint.Scheme, Host = endpoint.Host, Port = endpoint.Port
            }.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }
}
