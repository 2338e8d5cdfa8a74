namespace ZaltaNix.Models
{
    /// <summary>Single label/value or linked value row for read-only contact presentation UI.</summary>
    public sealed class ContactDetailFieldRow
    {
        public required string Label { get; init; }
        public required string Value { get; init; }

        public ContactDetailLinkKind LinkKind { get; init; }

        /// <summary>
        /// Any kind other than None counts as a link.
        /// </summary>
        public bool IsLink => LinkKind != ContactDetailLinkKind.None;

        /// <summary>
        /// A label of only whitespace is treated as absent, so the row can show a value alone.
        /// </summary>
        public bool HasLabel => !string.IsNullOrWhiteSpace(Label);
    }
}
