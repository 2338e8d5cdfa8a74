using System.IO;
using System.Collections.Frozen;
using Microsoft.Data.Sqlite;

namespace ZaltaNix.Helpers;

/// <summary>
/// Lists SQLite databases under a presentation content folder and describes one
/// table's schema.
/// </summary>
public static class PresentationSqliteCatalog
{
    /// <summary>Magic header that every SQLite 3 database begins with (16 bytes, trailing NUL).</summary>
    private static ReadOnlySpan<byte> SqliteMagic => "SQLite format 3\0"u8;

    /// <summary>
    /// Extensions that are always treated as SQLite without reading the file.
    /// </summary>
    private static readonly FrozenSet<string> SqliteExtensions =
        FrozenSet.Create(StringComparer.OrdinalIgnoreCase, ".sqlite", ".sqlite3", ".db");

    /// <summary>
    /// Extensions that are never SQLite — skipped before the magic-header read so asset files
    /// aren't opened one by one. Anything not on this list and not already recognized above
    /// gets the 16-byte magic-header check.
    /// </summary>
    private static readonly FrozenSet<string> SkipMagicExtensions = FrozenSet.Create(
        StringComparer.OrdinalIgnoreCase,
        ".html", ".htm", ".js", ".css", ".map", ".png", ".jpg", ".jpeg", ".gif", ".svg", ".webp", ".ico",
        ".woff", ".woff2", ".ttf", ".otf", ".mp4", ".webm", ".pdf", ".json", ".xml", ".txt", ".md");

    /// <summary>
    /// Slash-separated paths (relative to <paramref name="contentDirectory"/>) of every file
    /// with one of the SQLite extensions, sorted case-insensitively.
    /// </summary>
    public static IReadOnlyList<string> ListRelativePaths(string? contentDirectory)
    {
        if (string.IsNullOrWhiteSpace(contentDirectory) || !Directory.Exists(contentDirectory))
        {
            return [];
        }

        string root = Path.GetFullPath(contentDirectory);
        string rootPrefix = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        List<string> paths = [];
        try
        {
            // Each extension is enumerated separately, so files are found by extension only; the
            // magic-header check in LooksLikeSqlite is not used here.
            foreach (string fullPath in SqliteExtensions.SelectMany(ext => Directory.EnumerateFiles(root, "*" + ext, SearchOption.AllDirectories)))
            {
                string full = Path.GetFullPath(fullPath);
                // Full paths outside the root prefix are skipped, so every returned path is
                // relative to the content folder.
                if (!full.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Backslashes become forward slashes so paths compare the same way as
                // slash-separated requests.
                string rel = full[rootPrefix.Length..].Replace('\\', '/');
                paths.Add(rel);
            }
        }
        catch
        {
            return paths;
        }

        // Only a complete scan reaches this sort.
        paths.Sort(StringComparer.OrdinalIgnoreCase);
        return paths;
    }

    /// <summary>
    /// Describes one SQLite table: its name, its "CREATE TABLE" statement and every column's
    /// name/type/constraints. Returns an error code ("invalidPath" or "queryFailed") instead
    /// of raw exception text.
    /// </summary>
    public static object DescribeTable(string? contentDirectory, string? database, string? table)
    {
        // Every failure before the query maps to "invalidPath", so callers cannot tell a blank
        // table name from a missing file or table.
        if (string.IsNullOrWhiteSpace(table))
        {
            return new { error = "invalidPath" };
        }

        string? path = PresentationSqlitePathResolver.Resolve(contentDirectory, database);
        if (path is null)
        {
            return new { error = "invalidPath" };
        }

        try
        {
            using SqliteConnection connection = new($"Data Source={path};Mode=ReadOnly");
            connection.Open();

            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT name, sql FROM sqlite_master WHERE type = 'table' AND name = $name";
            command.Parameters.AddWithValue("$name", table);
            using SqliteDataReader reader = command.ExecuteReader();
            if (!reader.Read())
            {
                return new { error = "invalidPath" };
            }

            // The stored name from sqlite_master is used from here on, not the caller's text.
            string tableName = reader.GetString(0);
            string createSql = reader.IsDBNull(1) ? "" : reader.GetString(1);
            reader.Close();

            using SqliteCommand pragma = connection.CreateCommand();
            // Doubled quotes keep a name containing a quote inside one identifier, e.g. a"b
            // becomes "a""b".
            pragma.CommandText = $"PRAGMA table_info(\"{tableName.Replace("\"", "\"\"")}\")";
            using SqliteDataReader columnReader = pragma.ExecuteReader();

            List<object?> columns = [];

            while (columnReader.Read())
            {
                // notnull and pk arrive as integers and are turned into booleans; a null default
                // stays null.
                columns.Add(new { cid = columnReader.GetInt32(0), name = columnReader.GetString(1), type = columnReader.IsDBNull(2) ? "" : columnReader.GetString(2), notnull = columnReader.GetInt32(3) != 0, dflt_value = columnReader.IsDBNull(4) ? null : columnReader.GetValue(4)?.ToString(), pk = columnReader.GetInt32(5) != 0 });
            }

            return new { name = tableName, sql = createSql, columns };
        }
        catch
        {
            return new { error = "queryFailed" };
        }
    }

    /// <summary>
    /// True when <paramref name="fullPath"/> is a SQLite database — either by one of the
    /// well-known extensions above (no I/O at all) or by the "SQLite format 3\0" magic header on
    /// the first 16 bytes (catches extensionless or arbitrarily named databases).
    /// </summary>
    internal static bool LooksLikeSqlite(string fullPath)
    {
        string ext = Path.GetExtension(fullPath);
        if (SqliteExtensions.Contains(ext))
        {
            return true;
        }

        // Known asset types return false without opening the file, which keeps large content
        // folders cheap to scan.
        if (SkipMagicExtensions.Contains(ext))
        {
            return false;
        }

        try
        {
            using FileStream fs = File.OpenRead(fullPath);
            // A file shorter than 16 bytes cannot hold the header.
            if (fs.Length < SqliteMagic.Length)
            {
                return false;
            }

            Span<byte> header = stackalloc byte[16];
            // A short read fails the check even when the length check passed.
            return fs.Read(header) == SqliteMagic.Length && header.SequenceEqual(SqliteMagic);
        }
        catch
        {
            // Files that are locked or unreadable are reported as not SQLite rather than throwing.
            return false;
        }
    }
}
