/*
 * Holds three long ids: Id1, Id2 and ElementId.
 */
namespace LightningProtection.Models
{
    public class CreatedElementFrom2Elements
    {
        public long Id1 { get; set; }
        public long Id2 { get; set; }
        public long ElementId { get; set; }
    }
}
