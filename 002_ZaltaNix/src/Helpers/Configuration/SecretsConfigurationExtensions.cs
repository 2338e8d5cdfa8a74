using System.IO;
using Microsoft.Extensions.Configuration;

namespace ZaltaNix.Helpers.Configuration;

public static class SecretsConfigurationExtensions
{
    public const string SecretsFileName = "appsettings.Secrets.json";

    /// <summary>
    /// Añade overlay local (gitignored) sobre appsettings.json.
    /// La última fuente gana: variables de entorno vacías no deben borrar secretos locales.
    /// </summary>
    public static IConfigurationBuilder AddZaltaNixSecretsJson(
        this IConfigurationBuilder builder,
        string basePath)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // An empty base path adds no source rather than resolving against the current directory.
        if (string.IsNullOrWhiteSpace(basePath))
        {
            return builder;
        }

        var path = Path.Combine(basePath, SecretsFileName);
        // Optional: a missing file is not an error. Added after earlier sources, so its values
        // override them.
        return builder.AddJsonFile(path, optional: true, reloadOnChange: false);
    }
}
