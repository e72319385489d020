/*
 * Links a pair of integer ids, Id1 and Id2, to one resulting ElementId.
 */
namespace SolvoRio.Models
{
    public class CreatedElementFrom2Elements
    {
        public int Id1 { get; set; }
        public int Id2 { get; set; }

        public int ElementId { get; set; }
    }
}
