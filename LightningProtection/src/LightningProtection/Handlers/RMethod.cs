/*
 * Declares the three-value RMethod enum that both parameter classes store in Method.
 */
namespace LightningProtection.Handlers
{
    public enum RMethod
    {
        CO, RD, KS
    }
}
