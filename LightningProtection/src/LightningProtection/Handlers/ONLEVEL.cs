/*
 * Declares the ONLEVEL enum with five values: ZERO, ONE, MAX, MIN and UNDEF.
 */
namespace LightningProtection.Handlers
{
    public enum ONLEVEL
    {
        ZERO, ONE, MAX, MIN, UNDEF
    }
}
