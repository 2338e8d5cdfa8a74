namespace ZaltaNix.Data.Entities
{
    /// <summary>
    /// Label row; the trailing comment says TeamId is null for user-managed labels.
    /// </summary>
    public class LabelEntity
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Slug { get; set; }       
        public int? TeamId { get; set; }       // null for user-managed
        public string Color { get; set; }      // maps to badge color ("blue", "red", "green", etc.)
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
