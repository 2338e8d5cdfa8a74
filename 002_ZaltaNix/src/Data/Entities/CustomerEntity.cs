using System.ComponentModel.DataAnnotations.Schema;

namespace ZaltaNix.Data.Entities
{
    /// <summary>
    /// CRM customer row. Id is a local GUID string, separate from the server's ObjectId.
    /// </summary>
    public class CustomerEntity
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        
        /// <summary>Server CRM record UUID.</summary>
        public string ObjectId { get; set; } = string.Empty;
        /// <summary>Schema key used in API (e.g. "contacts", "accounts", "addresses", "users").</summary>
        public string Object { get; set; } = string.Empty;
        
        public bool IsPersonAccount { get; set; } = false;
        public bool IsActive { get; set; } = true;
        public string Name { get; set; } = string.Empty;
        public string Slug { get; set; } = string.Empty;

        // Additional fields
        public string? Salutation { get; set; }        // e.g. "Dr", "Mr", "Mrs"
        public string? Title { get; set; }             // e.g. "Cardiologist"
        public string? RelatedObjectId { get; set; }
        public string? RelatedObjectName { get; set; }
        public string? Designation { get; set; }
        public string? Specialty { get; set; }
        public string? RecordTypeId { get; set; }
        public string? RecordTypeName { get; set; }

        public bool IsFavorite { get; set; } = false;
        public bool IsCurrent { get; set; } = false;
        public DateTime? LastUsedAt { get; set; }
        /// <summary>
        /// True when the row exists only for UI (no live CRM record on device) — e.g. after a failed
        /// SelectUser call. Lets the UI differentiate "not selected" from "selected but not in CRM".
        /// </summary>
        public bool IsFake { get; set; } = false;
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// Falls back to the schema key Object when RecordTypeName is null.
        /// </summary>
        [NotMapped]
        public string DisplayType => RecordTypeName ?? Object;
        [NotMapped]
        public string Initials
        {
            // Worked example: "Anna Maria Berg" gives "AB" and "anna" gives "A". A blank name
            // gives "?".
            get
            {
                // RemoveEmptyEntries drops repeated spaces, so every part has at least one
                // character and [0] is safe.
                var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2)
                    return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
                return Name.Length > 0 ? Name[0].ToString().ToUpperInvariant() : "?";
            }
        }
    }
}
