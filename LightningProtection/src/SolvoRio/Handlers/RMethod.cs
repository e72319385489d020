/*
 * Three named options; this code attaches no behaviour to them.
 */
namespace SolvoRio.Handlers
{
    public enum RMethod
    {
        CO,
        RD,
        KS
    }
}
