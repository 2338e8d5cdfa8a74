/*
 * Describes one downloadable file of a presentation: its path, URL, size, hashes, install flag and
 * status text, with a navigation back to the owning presentation.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ZaltaNix.Data.Entities
{
    public class PresentationFileEntity
    {
        public int Id { get; set; }
        public int PresentationId { get; set; }
        public string PresentationCode { get; set; }

        public string Path { get; set; }

        public string Url { get; set; }
        public bool Installed { get; set; } = false;

        public long Size { get; set; }

        /// <summary>
        /// LocalHash and RemoteHash are both nullable, so a new row carries neither.
        /// </summary>
        public string? LocalHash { get; set; }

        public string? RemoteHash { get; set; }

        public string Status { get; set; } = "Available";

        public string? MimeType { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public virtual PresentationEntity Presentation { get; set; }
    }
}
