using System.Reflection;

namespace ZaltaNix.Helpers;

/// <summary>
///     Version shown in the app, read from the executing assembly.
/// </summary>
public static class AppVersionInfo
{
    /// <summary>Marketing version without prerelease/build suffixes, e.g. <c>5.0.0</c> or <c>0.0.2</c>.</summary>
    public static string Short => Cached.Value.Short;

    /// <summary>
    ///     Login header only — prefixed with <c>v</c>, e.g. <c>v1.1.1</c>. Same <see cref="Short" />.
    /// </summary>
    public static string LoginDisplay => "v" + Short;

    public static string BuildNumber => Cached.Value.Build;

    private static (string Short, string Build) Read()
    {
        var asm = Assembly.GetExecutingAssembly();
        var version = asm.GetName().Version;
        // The build number comes from the assembly version even when the short version comes from
        // the informational string.
        var build = version?.Build.ToString() ?? "0";

        var informational = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informational))
        {
            // Cuts at the first '+' or space, e.g. "5.0.0+abc123" gives "5.0.0"; a cut at index 0
            // keeps the whole string.
            var cut = informational.IndexOfAny(['+', ' ']);
            var core = (cut > 0 ? informational[..cut] : informational).Trim();
            if (core.Length > 0)
                return (core, build);
        }

        return (version?.ToString(3) ?? "0.0.0", build);
    }

    /// <summary>
    /// Read runs once per process; later reads return the same pair.
    /// </summary>
    private static readonly Lazy<(string Short, string Build)> Cached = new(Read);
}
