/*
 * Join row attaching a label to a presentation by their ids.
 */
namespace ZaltaNix.Data.Entities
{
    public class PresentationLabelCrossRef
    {
        public int PresentationId { get; set; }
        public int LabelId { get; set; }
    }
}
