/*
 * Builds the filtering tail of a contact search query. AppendSql appends " AND ..." conditions for
 * each non-empty criterion onto the caller's StringBuilder and collects matching named parameters
 * in a list. Bind then attaches that list to a DbCommand. Criterion values never enter the SQL
 * text; only the alias and column names do. Parameter names come from the list's current count, so
 * the same list must be passed to every append and then to Bind for the names to line up.
 */
using System.Data.Common;
using System.Text;
using ZaltaNix.Helpers;
using ZaltaNix.Models;

namespace ZaltaNix.Services;

internal static class UserContactSearchQuery
{
    public static void AppendSql(
        StringBuilder sql,
        List<(string Name, object Value)> parameters,
        UserContactSearchCriteria criteria,
        bool requiringEmailable,
        bool contactTypeExact = false,
        string alias = "u"
    )
    {
        // Emailable means a non-empty Email and no unsubscribe timestamp.
        if (requiringEmailable)
        {
            sql.AppendLine($" AND {alias}.Email IS NOT NULL AND {alias}.Email != ''");
            sql.AppendLine($" AND {alias}.unsubscribed_at IS NULL");
        }

        AppendEqNocase(sql, parameters, alias, "GreetingType", criteria.GreetingType);
        AppendEqNocase(sql, parameters, alias, "Salutation", criteria.Salutation);

        foreach (var field in UserContactTextField.All)
        {
            var raw = field.Get(criteria);
            // When contactTypeExact is set, the ContactType field switches from its usual match
            // kind to case-insensitive equality. ReferenceEquals depends on that field being the
            // same instance listed in All.
            var match =
                contactTypeExact && ReferenceEquals(field, UserContactTextField.ContactType)
                    ? UserContactTextMatch.Exact
                    : field.Match;
            switch (match)
            {
                case UserContactTextMatch.Email:
                    AppendEmail(sql, parameters, alias, raw);
                    break;
                case UserContactTextMatch.Npi:
                    AppendNpi(sql, parameters, alias, raw);
                    break;
                case UserContactTextMatch.Exact:
                    AppendEqNocase(sql, parameters, alias, field.SqlColumn, raw);
                    break;
                default:
                    AppendLike(sql, parameters, alias, field.SqlColumn, raw);
                    break;
            }
        }

        // Either date bound also excludes contacts that have no last contacted date.
        if (criteria.LastContactedStart is not null || criteria.LastContactedEnd is not null)
            sql.AppendLine($" AND {alias}.last_contacted_date IS NOT NULL");
        // Only the date part of the start is used, so a start with a time of day still includes
        // that whole day.
        if (criteria.LastContactedStart is { } lastStart)
        {
            var name = NextName(parameters);
            sql.AppendLine($" AND {alias}.last_contacted_date >= {name}");
            parameters.Add((name, lastStart.Date));
        }
        if (criteria.LastContactedEnd is { } lastEnd)
        {
            var name = NextName(parameters);
            sql.AppendLine($" AND {alias}.last_contacted_date < {name}");
            // The end date is inclusive. An end on day D at 15:00 becomes "< day D+1 at 00:00",
            // which keeps every time on day D.
            parameters.Add((name, lastEnd.Date.AddDays(1)));
        }
        if (criteria.EmailDeliverability is { } deliverability)
            AppendEqNocase(
                sql,
                parameters,
                alias,
                "EmailDeliverabilityStatus",
                UserContactLike.DeliverabilityApiValue(deliverability)
            );
    }

    /// <summary>
    /// Creates one command parameter per list entry, in list order, with the same name and value.
    /// </summary>
    public static void Bind(DbCommand cmd, List<(string Name, object Value)> parameters)
    {
        foreach (var (name, value) in parameters)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = name;
            param.Value = value;
            cmd.Parameters.Add(param);
        }
    }

    private static void AppendLike(
        StringBuilder sql,
        List<(string Name, object Value)> parameters,
        string alias,
        string column,
        string raw
    )
    {
        // No condition is added when ContainsPattern gives null. The C# string '\\' yields ESCAPE
        // '\' in SQL, so a backslash in the pattern escapes the following character.
        var pattern = UserContactLike.ContainsPattern(raw);
        if (pattern is null)
            return;

        var name = NextName(parameters);
        sql.AppendLine($" AND {alias}.{column} LIKE {name} ESCAPE '\\'");
        parameters.Add((name, pattern));
    }

    private static void AppendEqNocase(
        StringBuilder sql,
        List<(string Name, object Value)> parameters,
        string alias,
        string column,
        string? value
    )
    {
        // Null or empty values add nothing; whitespace is not trimmed here.
        if (string.IsNullOrEmpty(value))
            return;

        var name = NextName(parameters);
        sql.AppendLine($" AND {alias}.{column} = {name} COLLATE NOCASE");
        parameters.Add((name, value));
    }

    private static void AppendEmail(
        StringBuilder sql,
        List<(string Name, object Value)> parameters,
        string alias,
        string raw
    )
    {
        var trimmed = raw.Trim();
        if (trimmed.Length == 0)
            return;

        // A complete address is matched by case-insensitive equality, and anything else as a
        // contains match.
        if (UserContactLike.IsExactEmail(trimmed))
            AppendEqNocase(sql, parameters, alias, "Email", trimmed);
        else
            AppendLike(sql, parameters, alias, "Email", trimmed);
    }

    private static void AppendNpi(
        StringBuilder sql,
        List<(string Name, object Value)> parameters,
        string alias,
        string raw
    )
    {
        var trimmed = raw.Trim();
        if (trimmed.Length == 0)
            return;

        // An exact NPI is compared with plain equality and no collation; other input falls back to
        // a contains match.
        if (UserContactLike.IsExactNpi(trimmed))
        {
            var name = NextName(parameters);
            sql.AppendLine($" AND {alias}.Npi = {name}");
            parameters.Add((name, trimmed));
            return;
        }

        AppendLike(sql, parameters, alias, "Npi", trimmed);
    }

    private static string NextName(List<(string Name, object Value)> parameters) =>
        "@c" + parameters.Count;
}
