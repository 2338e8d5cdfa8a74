/*
 * Builds the user-facing text for recipient deliverability warnings. BuildFooterMessage picks one
 * state in a fixed priority: checking, then will-bounce, then prior-bounce, then caution. For the
 * two blocking states it joins headline, body and closer with Environment.NewLine; for caution it
 * returns a single advisory sentence. EmailSummary shortens long address lists so the wording in
 * Body and AdvisoryMessage stays readable.
 */
using ZaltaNix.Models.EmailCompose;

namespace ZaltaNix.Helpers;

/// <summary>User-facing deliverability copy (report vocabulary only).</summary>
public static class SendEmailComposeDeliverabilityNotice
{
    public enum Kind
    {
        Checking,
        BlockingWillBounce,
        BlockingPriorBounce,
        Advisory,
    }

    public static string CheckingMessage => "Checking email…";

    /// <summary>
    /// Returns empty for null or empty input, lists one or two addresses in full, and collapses the
    /// rest into a count. Example: a, b, c, d gives "a, b, and 2 more".
    /// </summary>
    public static string EmailSummary(IReadOnlyList<string> emails)
    {
        if (emails == null || emails.Count == 0)
        {
            return string.Empty;
        }

        if (emails.Count == 1)
        {
            return emails[0];
        }

        if (emails.Count == 2)
        {
            return $"{emails[0]} and {emails[1]}";
        }

        var shown = string.Join(", ", emails.Take(2));
        var rest = emails.Count - 2;
        return $"{shown}, and {rest} more";
    }

    /// <summary>Warning header line (before detail), e.g. <c>We can’t email alex@example.com</c>.</summary>
    public static string Headline(IReadOnlyList<string> emails) =>
        emails.Count == 1
            ? $"We can’t email {emails[0]}"
            : "We can’t email these addresses";

    /// <summary>Warning detail line (after headline).</summary>
    public static string Body(Kind kind, IReadOnlyList<string> emails)
    {
        // Zero addresses also take the plural wording, with an empty summary.
        var many = emails.Count != 1;
        var summary = EmailSummary(emails);

        // Only the two blocking kinds have body text; Checking and Advisory fall to the default
        // and yield an empty string.
        return kind switch
        {
            Kind.BlockingWillBounce => many
                ? $"These addresses look like they will bounce: {summary}. Check for typos or use different emails."
                : "This address looks like it will bounce. Check for a typo or use a different email.",

            Kind.BlockingPriorBounce => many
                ? $"Mail to these addresses bounced before: {summary}. Use different emails if you have them."
                : "Mail to this address bounced before, so we shouldn’t send again. Use a different email if you have one.",

            _ => string.Empty,
        };
    }

    /// <summary>Second notice line (after detail).</summary>
    public static string Closer => "You can still add other people to this message.";

    /// <summary>
    /// A single address is named inline; any other count uses the colon form with the shortened
    /// summary.
    /// </summary>
    public static string AdvisoryMessage(IReadOnlyList<string> emails) =>
        emails.Count == 1
            ? $"We’re not sure mail will arrive at {emails[0]}."
            : $"We’re not sure mail will arrive at: {EmailSummary(emails)}.";

    /// <summary>Footer copy for the selected recipient only.</summary>
    public static string? BuildFooterMessage(
        bool isVerifying,
        IReadOnlyList<SendEmailComposeRecipient> willBounce,
        IReadOnlyList<SendEmailComposeRecipient> priorBounce,
        IReadOnlyList<SendEmailComposeRecipient> caution)
    {
        if (isVerifying)
        {
            return CheckingMessage;
        }

        // The order of checks sets precedence: any will-bounce recipient hides prior-bounce and
        // caution recipients, even when those lists are non-empty.
        if (willBounce.Count > 0)
        {
            // Blank emails are dropped, so this list can be shorter than willBounce; if every
            // email is blank, Headline gets an empty list and uses the plural line.
            var emails = willBounce.Select(r => r.Email).Where(e => !string.IsNullOrWhiteSpace(e)).ToList();

            return string.Join(
                Environment.NewLine,
                [
                    Headline(emails),
                    Body(Kind.BlockingWillBounce, emails),
                    Closer,
                ]);
        }

        if (priorBounce.Count > 0)
        {
            var emails = priorBounce.Select(r => r.Email).Where(e => !string.IsNullOrWhiteSpace(e)).ToList();

            return string.Join(
                Environment.NewLine,
                [
                    Headline(emails),
                    Body(Kind.BlockingPriorBounce, emails),
                    Closer,
                ]);
        }

        if (caution.Count > 0)
        {
            var emails = caution.Select(r => r.Email).Where(e => !string.IsNullOrWhiteSpace(e)).ToList();

            return AdvisoryMessage(emails);
        }

        // Null means no notice at all, which differs from an empty string.
        return null;
    }
}
