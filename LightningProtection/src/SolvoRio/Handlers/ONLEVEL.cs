/*
 * Five named states; this code attaches no behaviour to them.
 */
namespace SolvoRio.Handlers
{
    public enum ONLEVEL
    {
        ZERO,
        ONE,
        MAX,
        MIN,
        UNDEF
    }
}
