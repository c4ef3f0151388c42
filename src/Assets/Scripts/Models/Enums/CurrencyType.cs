/*
 * Currency kinds with None as zero, then Mineral, Gas and Starbux.
 */
namespace PixelStarships
{
    public enum CurrencyType
    {
        None,
        Mineral,
        Gas,
        Starbux
    }
}
