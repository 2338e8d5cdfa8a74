/*
 * Matches a typed recipient query against contact emails and decides when remote search should run
 * and when to offer adding an unknown address. Every method is static and works only on its
 * arguments, so callers supply the search state themselves. The two HasExactEmailMatch overloads
 * compare raw strings ignoring case. ExactEmailMatches and RemoteDisplayResults also trim both
 * sides through NormalizedEmail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaltaNix.Models;

namespace ZaltaNix.Helpers;

/// <summary>
/// Pure helpers for Send Email recipient search (exact-email matching).
/// </summary>
public static class SendEmailComposeRecipientSearch
{
    public static string NormalizedEmail(string? email) =>
        (email ?? string.Empty).Trim().ToLowerInvariant();

    public static bool HasExactEmailMatch(string query, IEnumerable<string> emails)
    {
        // A blank query never counts as a match, even when a listed email is also blank.
        if (string.IsNullOrWhiteSpace(query))
        {
            return false;
        }

        foreach (var email in emails)
        {
            if (string.Equals(email, query, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Local contacts are scanned first, and the remote sequence is only enumerated when no local
    /// contact matches.
    /// </summary>
    public static bool HasExactEmailMatch(
        string query,
        IEnumerable<UserContactDisplayData> local,
        IEnumerable<UserContactDisplayData> remote)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            return false;
        }

        foreach (var contact in local)
        {
            if (string.Equals(contact.Email, query, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        foreach (var contact in remote)
        {
            if (string.Equals(contact.Email, query, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    public static IReadOnlyList<UserContactDisplayData> ExactEmailMatches(
        string query,
        IEnumerable<UserContactDisplayData> contacts)
    {
        var key = NormalizedEmail(query);
        // A null or whitespace-only query returns an empty list without touching contacts.
        if (key.Length == 0)
        {
            return Array.Empty<UserContactDisplayData>();
        }

        // Contacts with blank emails are skipped; duplicates are all kept in their original order.
        return contacts
            .Where(c => !string.IsNullOrWhiteSpace(c.Email) &&
                        NormalizedEmail(c.Email) == key)
            .ToList();
    }

    public static IReadOnlyList<UserContactDisplayData> RemoteDisplayResults(
        string query,
        bool prefersExactEmail,
        IReadOnlyList<UserContactDisplayData> mapped)
    {
        if (!prefersExactEmail)
        {
            return mapped;
        }

        var exactMatches = ExactEmailMatches(query, mapped);
        return exactMatches.Count > 0 ? exactMatches : mapped;
    }

    /// <summary>
    /// Offers the add option only after a search has run, local and remote searching have both
    /// finished, and no exact match exists.
    /// </summary>
    public static bool ShouldOfferAddEmailNotFound(
        bool queryLooksLikeEmail,
        bool hasSearched,
        bool isSearching,
        bool isSearchingRemote,
        bool hasExactEmailMatch)
        => queryLooksLikeEmail &&
           hasSearched &&
           !isSearching &&
           !isSearchingRemote &&
           !hasExactEmailMatch;

    public static bool ShouldSearchRemote(
        string query,
        bool looksLikeEmail,
        int localResultCount,
        bool isOnline,
        int minimumRemoteSearchLength)
    {
        // With a minimum of 3, "jo" never goes remote and neither does any query while offline.
        if (!isOnline || query.Trim().Length < minimumRemoteSearchLength)
        {
            return false;
        }

        // Email-like queries always search remotely; other queries do so only when local search
        // found nothing.
        return looksLikeEmail || localResultCount == 0;
    }
}
