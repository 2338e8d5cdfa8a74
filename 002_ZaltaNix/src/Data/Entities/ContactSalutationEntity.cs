namespace ZaltaNix.Data.Entities
{
    /// <summary>
    /// Contact salutation option (ZaltaNix API <c>GET /api/contact-salutations</c>). Mirrors Mobile <c>SalutationEntity</c>.
    /// </summary>
    public sealed class ContactSalutationEntity
    {
        /// <summary>
        /// Salutation option for a locale; Position sets display order.
        /// </summary>
        public int Id { get; set; }
        public string Locale { get; set; } = "";
        public string Value { get; set; } = "";
        public int Position { get; set; }
    }
}
