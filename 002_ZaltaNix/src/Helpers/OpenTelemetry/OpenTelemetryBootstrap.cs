/*
 * Registers trace, metric and log export over OTLP in the service collection, and later fills in
 * identity and diagnostics from the built provider. TryAdd runs during registration. It reads the
 * OpenTelemetry section and the environment through OpenTelemetryConfiguration and stops quietly
 * when export is off, the key is blank or the endpoint is not an absolute URI. It records what it
 * started in OpenTelemetryService. SeedFromServices runs afterwards and pushes device,
 * environment, region and user values into the shared OpenTelemetryIdentity state, which the
 * resource detector and the log processor read. ConfigureOtlp gives each signal its own URL path
 * and HttpClient.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Instrumentation.Http;
using OpenTelemetry.Logs;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers.Logging;

namespace ZaltaNix.Helpers.OpenTelemetry;

public static class OpenTelemetryBootstrap
{
    public static void TryAdd(IServiceCollection services, IConfiguration configuration)
    {
        try
        {
            var options = new OpenTelemetryOptions();
            configuration.GetSection(OpenTelemetryOptions.SectionName).Bind(options);
            // Each early return registers nothing and leaves IsStarted unset, so the app runs
            // without telemetry.
            if (!OpenTelemetryConfiguration.IsExportEnabled(options))
                return;

            var apiKey = OpenTelemetryConfiguration.ResolveApiKey(options);
            if (string.IsNullOrEmpty(apiKey))
                return;

            var endpoint = OpenTelemetryConfiguration.ResolveEndpoint(options);
            if (!Uri.TryCreate(endpoint, UriKind.Absolute, out var endpointUri))
                return;

            var sampleRatio = OpenTelemetryConfiguration.ResolveSamplerArg(options);
            OpenTelemetryService.StartedEndpoint = endpoint;
            OpenTelemetryService.StartedSampleRatio = sampleRatio;
            // Only the key's length is kept, so status reporting can show that a key was found
            // without holding the key itself.
            OpenTelemetryService.StartedApiKeyLength = apiKey.Length;
            // Settings are passed as null at this point; SeedFromServices recomputes this value
            // with the user's setting and overwrites it.
            OpenTelemetryService.StartedEnvironment =
                OpenTelemetryResourceMapping.DeploymentEnvironment(null, options.Environment);
            // The no-output propagator stops trace-context headers from being written onto
            // outgoing HTTP requests.
            System.Diagnostics.DistributedContextPropagator.Current =
                System.Diagnostics.DistributedContextPropagator.CreateNoOutputPropagator();
            // The listener starts before any exporter exists, so the exporter's event source is
            // enabled once it is created. Its events are dropped until SeedFromServices attaches a
            // logger.
            OpenTelemetryExporterDiagnostics.EnsureStarted();

            services.AddLogging(logging =>
            {
                // The empty-category rule applies to every category and sends only Warning and
                // above to the OpenTelemetry provider, the same threshold as
                // OpenTelemetryLogBridge.ShouldExport.
                logging.AddFilter<OpenTelemetryLoggerProvider>(string.Empty, LogLevel.Warning);
                // The longer "OpenTelemetry" prefix wins over the empty rule. The diagnostics
                // logger created in SeedFromServices therefore never feeds its own messages back
                // into OTLP export.
                logging.AddFilter<OpenTelemetryLoggerProvider>("OpenTelemetry", LogLevel.None);
            });

            services.AddOpenTelemetry()
                .ConfigureResource(resource =>
                {
                    resource.AddService(
                        "zaltanix-windows",
                        serviceNamespace: "zaltanix",
                        serviceVersion: AppVersionInfo.Short);
                    resource.AddDetector(new OpenTelemetryResourceDetector());
                })
                .WithTracing(tracing =>
                {
                    // Root spans are kept at sampleRatio, so 0.15 keeps about 15 of every 100 new
                    // traces. Child spans follow their parent's decision.
                    tracing.SetSampler(
                        new ParentBasedSampler(new TraceIdRatioBasedSampler(sampleRatio)));
                    tracing.AddSource("System.Net.Http");
                    tracing.AddHttpClientInstrumentation(http =>
                    {
                        // A request for which the policy returns false produces no span.
                        http.FilterHttpRequestMessage = OpenTelemetryTracePolicy.ShouldInstrument;
                        http.EnrichWithHttpRequestMessage = EnrichHttpRequest;
                    });
                    tracing.AddOtlpExporter(otlp =>
                    {
                        ConfigureOtlp(otlp, endpointUri, "traces", apiKey);
                    });
                })
                .WithMetrics(metrics =>
                {
                    metrics.AddMeter(OpenTelemetryMetrics.MeterName);
                    metrics.AddHttpClientInstrumentation();
                    metrics.AddOtlpExporter((otlp, reader) =>
                    {
                        ConfigureOtlp(otlp, endpointUri, "metrics", apiKey);
                        // Metrics are pushed every 15 seconds.
                        reader.PeriodicExportingMetricReaderOptions.ExportIntervalMilliseconds = 15000;
                    });
                })
                .WithLogging(logging =>
                {
                    // The processor is added before the exporter, so category and identity
                    // attributes are already on each record when it is exported.
                    logging.AddProcessor(new OpenTelemetryIdentityLogProcessor());
                    logging.AddOtlpExporter(otlp =>
                    {
                        ConfigureOtlp(otlp, endpointUri, "logs", apiKey);
                    });
                }, logOptions =>
                {
                    // The rendered message text and the structured state values are both exported.
                    logOptions.IncludeFormattedMessage = true;
                    logOptions.ParseStateValues = true;
                });

            OpenTelemetryService.IsStarted = true;
        }
        catch
        {
            // Any exception during setup is swallowed and reported only through this flag.
            OpenTelemetryService.IsStarted = false;
        }
    }

    public static void SeedFromServices(IServiceProvider services)
    {
        try
        {
            // GetService returns null for unregistered services, so each source below is optional.
            var environment = services.GetService<LogEnvironmentContext>();
            if (environment is not null)
                OpenTelemetryIdentity.SetDevice(environment.AppId, environment.DeviceModel, environment.OsVersion);

            var settings = services.GetService<ISettingsService>();
            var configuration = services.GetService<IConfiguration>();
            var options = new OpenTelemetryOptions();
            configuration?.GetSection(OpenTelemetryOptions.SectionName).Bind(options);
            // The settings value, which TryAdd did not have, now takes part, and the result
            // replaces the earlier StartedEnvironment.
            var environmentValue =
                OpenTelemetryResourceMapping.DeploymentEnvironment(
                    settings?.Environment, options.Environment);
            OpenTelemetryIdentity.SetDeploymentEnvironment(environmentValue);
            OpenTelemetryService.StartedEnvironment = environmentValue;
            if (settings is not null)
            {
                // The region is set even when it is null, which clears any earlier value.
                OpenTelemetryIdentity.SetRegion(settings.Region);
                // Without a user id, SetUser is not called and any identity set earlier stays in
                // place.
                if (settings.UserId is { } userId)
                    OpenTelemetryIdentity.SetUser(userId, settings.TeamId);
            }

            var factory = services.GetService<ILoggerFactory>();
            // The filter rules keep this category out of OTLP export, so exporter diagnostics
            // reach only other log providers.
            var otelLogger = factory?.CreateLogger("OpenTelemetry");
            if (otelLogger is not null)
                OpenTelemetryExporterDiagnostics.AttachLogger(otelLogger);
        }
        catch
        {
            // Identity seeding is best-effort; HTTP / logs still flow without user grouping.
        }
    }

    /// <summary>
    /// Applies the same two filter rules as TryAdd to a logging builder configured on its own; any
    /// failure is ignored.
    /// </summary>
    public static void AddLoggingFilter(ILoggingBuilder logging)
    {
        try
        {
            logging.AddFilter<OpenTelemetryLoggerProvider>(string.Empty, LogLevel.Warning);
            logging.AddFilter<OpenTelemetryLoggerProvider>("OpenTelemetry", LogLevel.None);
        }
        catch
        {
        }
    }

    private static void ConfigureOtlp(
        OtlpExporterOptions otlp,
        Uri baseEndpoint,
        string signal,
        string apiKey)
    {
        var baseUrl = baseEndpoint.AbsoluteUri.TrimEnd('/');
        otlp.Endpoint = new Uri($"{baseUrl}/v1/{signal}");
        otlp.Protocol = OtlpExportProtocol.HttpProtobuf;
        // The key is sent both through the exporter's header option and as a default header on the
        // client below.
        otlp.Headers = $"X-Otel-Api-Key={apiKey}";

        var client = CreateOtlpHttpClient(apiKey);
        // The factory returns the same client on every call. ConfigureOtlp runs once per exporter,
        // so each signal gets its own client.
        otlp.HttpClientFactory = () => client;
    }

    private static System.Net.Http.HttpClient CreateOtlpHttpClient(string apiKey)
    {
        // Pooled connections are replaced after five minutes, so DNS changes to the collector are
        // picked up.
        var client = new System.Net.Http.HttpClient(new System.Net.Http.SocketsHttpHandler
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        });
        client.DefaultRequestHeaders.TryAddWithoutValidation(
            "X-Otel-Api-Key",
            apiKey);
        return client;
    }

    private static void EnrichHttpRequest(System.Diagnostics.Activity activity, System.Net.Http.HttpRequestMessage request)
    {
        // The span name and the url.full tag come from OpenTelemetryTracePolicy, so the tag holds
        // the redacted URL.
        activity.DisplayName = OpenTelemetryTracePolicy.SpanName(request);
        var uri = request.RequestUri;
        if (uri is not null)
            activity.SetTag("url.full", OpenTelemetryTracePolicy.RedactedUrlString(uri));
    }
}
