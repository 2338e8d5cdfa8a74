using System.Collections.Generic;

namespace ZaltaNix.Models
{
    /// <summary>Section heading plus rows surfaced to the read-only details layout.</summary>
    public sealed class ContactDetailSection
    {
        public required string Header { get; init; }

        public required IReadOnlyList<ContactDetailFieldRow> Fields { get; init; }

        /// <summary>
        /// An empty Fields list reports no fields. Fields itself must be set but is assumed
        /// non-null.
        /// </summary>
        public bool HasFields => Fields.Count > 0;
        /// <summary>
        /// A whitespace-only header counts as no header.
        /// </summary>
        public bool HasHeader => !string.IsNullOrWhiteSpace(Header);
    }
}
