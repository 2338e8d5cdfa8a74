namespace ZaltaNix.Helpers;

/// <summary>
/// Validates an operator-entered email list name before the server persists it. The
/// trim/length rules require a name of 5–100 non-blank characters, checked locally so
/// the operator gets immediate feedback and a bad name is rejected before it is sent.
/// Pure and UI-independent.
/// </summary>
public static class EmailListNameValidator
{
    /// <summary>Inclusive lower bound on the list name length.</summary>
    public const int MinimumLength = 5;

    /// <summary>Inclusive upper bound on the list name length.</summary>
    public const int MaximumLength = 100;

    /// <summary>
    /// The shared helper line beneath a list-name field, spelling out the required
    /// length — one source so every list-name field states the same requirement.
    /// Consumers that show an error banner reuse <see cref="Validate"/>'s
    /// <see cref="Outcome"/> messages.
    /// </summary>
    public const string NameLengthRequirementText = "Name must be 5–100 characters.";

    /// <summary>
    /// Trims <paramref name="name"/> and checks its length. A Valid outcome carries the
    /// trimmed name; any other kind leaves <see cref="Outcome.TrimmedName"/> null so an
    /// unvalidated name can never be persisted by accident.
    /// </summary>
    public static Outcome Validate(string name)
    {
        // A null name is treated like an empty one, so callers never get an exception and see the
        // Empty outcome instead; trimming first means "  ab  " counts as 2 characters and fails as
        // TooShort.
        var trimmed = (name ?? string.Empty).Trim();
        // Empty is checked before TooShort so a blank entry gets the "required" message rather
        // than a minimum-length one.
        if (trimmed.Length == 0)
            return new Outcome(OutcomeKind.Empty, null);
        if (trimmed.Length < MinimumLength)
            return new Outcome(OutcomeKind.TooShort, null);
        // The upper bound is inclusive: a trimmed name of exactly 100 characters passes, 101
        // fails.
        if (trimmed.Length > MaximumLength)
            return new Outcome(OutcomeKind.TooLong, null);
        // Only this path hands back a non-null name, and it is the trimmed form that should be
        // persisted.
        return new Outcome(OutcomeKind.Valid, trimmed);
    }

    /// <summary>
    /// Trims an operator-entered description; blank after trimming becomes null so the
    /// server stores no description rather than a row of spaces.
    /// </summary>
    public static string? NormalizedDescription(string? description)
    {
        // Null and whitespace-only descriptions both collapse to null, e.g. "   " becomes null and
        // " Booth A " becomes "Booth A".
        var trimmed = (description ?? string.Empty).Trim();
        return trimmed.Length == 0 ? null : trimmed;
    }

    /// <summary>Why a name failed validation — or that it passed.</summary>
    public enum OutcomeKind
    {
        Valid,
        Empty,
        TooShort,
        TooLong,
    }

    /// <summary>
    /// The result of validating a list name: the <see cref="OutcomeKind"/>, plus the
    /// trimmed name when valid. The operator-facing message lives on the outcome so
    /// every caller surfaces the same wording.
    /// </summary>
    /// <param name="Kind">Why the name failed validation, or that it passed.</param>
    /// <param name="TrimmedName">The trimmed name; non-null exactly when <see cref="IsValid"/> is true.</param>
    public readonly record struct Outcome(OutcomeKind Kind, string? TrimmedName)
    {
        /// <summary>
        /// Equivalent to TrimmedName being non-null, since Validate sets the name only for Valid.
        /// </summary>
        public bool IsValid => Kind == OutcomeKind.Valid;

        /// <summary>Operator-facing reason for an invalid name; null when valid.</summary>
        public string? ErrorMessage => Kind switch
        {
            OutcomeKind.Valid => null,
            OutcomeKind.Empty => "List name is required.",
            OutcomeKind.TooShort => $"List name must be at least {MinimumLength} characters.",
            OutcomeKind.TooLong => $"List name must be {MaximumLength} characters or fewer.",
            _ => "Invalid list name.",
        };
    }
}
