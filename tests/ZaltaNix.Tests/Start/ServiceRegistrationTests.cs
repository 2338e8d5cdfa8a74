/*
 * Reads App.xaml.cs and AppSetup.cs as text and collects every type name they register, then
 * checks two things against that set. The first scans all source files for App.GetService<T>()
 * calls and requires each T to be registered or a framework service. The second loads the app
 * assembly, takes each registered concrete type's widest constructor and requires every parameter
 * to be registered, a framework service, a Dispatcher or optional; types that fail to load are
 * collected and must match CannotInspect exactly.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Tests.Start;

/// <summary>
/// App (a WPF type) can't start on Linux, so its container is checked from its source (App and AppSetup): every type the code asks
/// App.GetService for is registered, and so is every constructor parameter of the registered services that load here.
/// </summary>
public class ServiceRegistrationTests
{
    /// <summary>
    /// Resolved when the class is first used; if the source folder is not found the type
    /// initializer throws and every test here fails.
    /// </summary>
    private static readonly string Src = FindSrc();
    private static readonly string AppSource =
        File.ReadAllText(Path.Combine(Src, "App.xaml.cs")) + File.ReadAllText(Path.Combine(Src, "AppSetup.cs"));

    /// <summary>
    /// Open generic definitions such as ILogger&lt;&gt; let any closed form match in the
    /// constructor check.
    /// </summary>
    private static readonly Type[] FrameworkServices =
    [
        typeof(IConfiguration), typeof(ILoggerFactory), typeof(IHttpClientFactory), typeof(TimeProvider),
        typeof(IServiceProvider), typeof(IDbContextFactory<>), typeof(DbContextOptions<>), typeof(ILogger<>), typeof(ILogger),
    ];

    /// <summary>
    /// The registered types this test can't inspect, their constructors followed by reading the code instead: those
    /// that load a WPF type (or are one: pages, windows) and those of other assemblies. One more is one more unchecked.
    /// </summary>
    private static readonly string[] CannotInspect =
    [
        "ContactsPage", "LoginPage", "MainShell", "MainWindow", "SettingsPage",
        "AttendeeListViewModel", "CampaignDetailViewModel", "CampaignsListViewModel", "CongressesViewModel",
        "ConversationDetailViewModel", "EmailListDetailViewModel", "EmailListMembersViewModel", "EmailListsViewModel",
        "HaystackViewModel", "MessagingViewModel", "PresentationViewerViewModel", "SentEmailDetailViewModel",
        "SentEmailsListViewModel", "IShellPageFactory", "ShellPageFactory", "PresentationDownloadOrchestrator",
        "PresentationExportService", "TeamSwitchService", "TransientSuccessFeedback", "UserInteractionModeWatcher",
        "ContentDialogService", "IContentDialogService", "SnackbarService", "ISnackbarService", "ILoggerProvider",
    ];

    /// <summary>
    /// Takes the name from typeof(X) and both type arguments from AddSingleton, AddTransient and
    /// AddRefitGeneratedClient; for example AddSingleton&lt;IFoo, Foo&gt; adds IFoo and Foo. Names
    /// are bare, without namespaces.
    /// </summary>
    private static readonly HashSet<string> Registered = Regex
        .Matches(AppSource, @"typeof\((\w+)\)|Add(?:Singleton|Transient|RefitGeneratedClient)<(\w+)(?:,\s*(\w+))?>")
        .SelectMany(m => m.Groups.Values.Skip(1).Where(g => g.Success).Select(g => g.Value))
        .ToHashSet();

    [Fact]
    public void EveryTypeAskedOfApp_IsRegistered()
    {
        // The pattern drops a namespace prefix and any generic arguments, so
        // App.GetService<Ns.Foo<Bar>>() records Foo.
        var asked = Directory.EnumerateFiles(Src, "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"App\.GetService<(?:[\w.]+\.)?(\w+)(?:<[^>]*>)?>\(\)"))
            .Select(m => m.Groups[1].Value)
            .ToHashSet();

        // Prefix matching lets a framework type name such as ILogger`1 cover a request for
        // ILogger<T>; Dispatcher is allowed by name.
        var missing = asked.Where(name => !Registered.Contains(name)
            && !FrameworkServices.Any(t => t.Name.StartsWith(name, StringComparison.Ordinal)) && name != "Dispatcher");
        Assert.Empty(missing);
    }

    [Fact]
    public void RegisteredServices_FindEveryConstructorParameter()
    {
        Type?[] types;
        try
        {
            types = typeof(ZaltaNix.Helpers.ZaltaNixPaths).Assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // When some types fail to load, ex.Types still holds those that loaded, with null in
            // place of the rest.
            types = ex.Types;
        }

        var missing = new List<string>();
        var skipped = new List<string>();
        // Interfaces and abstract types are left out since only concrete types have constructors
        // to check; a registered name with no type here hits the TypeLoadException below and
        // counts as skipped.
        foreach (var name in Registered.Where(n => !types.Any(t => t is not null && t.Name == n && (t.IsInterface || t.IsAbstract))))
        {
            var type = types.FirstOrDefault(t => t is not null && t.Name == name);
            ConstructorInfo[] ctors;
            try
            {
                ctors = type?.GetConstructors() ?? throw new TypeLoadException(name);
                // Reading every parameter type forces referenced assemblies to load, so a type
                // that needs one missing here fails at this point and is skipped rather than
                // reported missing.
                _ = ctors.SelectMany(c => c.GetParameters()).Select(p => p.ParameterType.Name).ToList();
            }
            catch (Exception ex) when (ex is FileNotFoundException or TypeLoadException)
            {
                skipped.Add(name);
                continue;
            }

            // Only the constructor with the most parameters is checked; on a tie the first one
            // listed is kept.
            var ctor = ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            foreach (var p in ctor?.GetParameters() ?? [])
            {
                var t = p.ParameterType;
                var known = p.HasDefaultValue || Registered.Contains(t.Name)
                    || FrameworkServices.Contains(t.IsGenericType ? t.GetGenericTypeDefinition() : t)
                    || t.FullName == "System.Windows.Threading.Dispatcher";
                if (!known) missing.Add($"{name}({t.Name} {p.Name})");
            }
        }

        Assert.Empty(missing);
        // Both lists are sorted before comparing, so a service that newly fails to load, or one
        // that now loads, fails this assertion.
        Assert.Equal(CannotInspect.Order(), skipped.Order());
    }

    private static string FindSrc()
    {
        // Walks up from the test output folder until a parent holds 002_ZaltaNix/src.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var src = Path.Combine(dir.FullName, "002_ZaltaNix", "src");
            if (Directory.Exists(src)) return src;
        }

        throw new DirectoryNotFoundException("002_ZaltaNix/src");
    }
}
